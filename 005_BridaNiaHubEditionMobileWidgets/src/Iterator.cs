using System;
using System.Collections;
using System.Reflection;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;

namespace BridaNia.HubEdition.MobileWidgets {
	/// <summary>
	/// Repeats ItemTemplate for each row of DataSource, up to PageSize rows, and sends Command
	/// clicks inside a row to a named method on the page or user control that contains it.
	/// </summary>
	[ParseChildren(true)]
	public class Iterator : MobileControl, INamingContainer {
		private IEnumerable _dataSource;
		private int _pageSize = 10;
		private ITemplate _itemTemplate;
		private ITemplate _invisibleTemplate;
		private String _itemCommandName;
		private bool _useBullets;
		private ArrayList _attrList;

		#region Properties
		public ArrayList AttributeList {
			get { return _attrList; }
			set { _attrList = value; }
		}

		public string OnItemCommand {
			get { return _itemCommandName; }
			set { _itemCommandName = value; }
		}

		public int PageSize {
			get { return _pageSize ; }
			set { _pageSize = value; }
		}

		public bool UseBullets {
			get { return _useBullets; }
			set { _useBullets = value; }
		}
        #endregion

		#region Standard control implementation

		public IEnumerable DataSource
		{
			set
			{
				_dataSource = value;
			}
			get
			{
				return _dataSource;
			}
		}

		[
		TemplateContainer(typeof(RepeaterItem))
		]
		public ITemplate ItemTemplate
		{
			get
			{
				return _itemTemplate;
			}
			set
			{
				_itemTemplate = value;
			}
		}

		[
		TemplateContainer(typeof(InvisibleItem))
		]
		public ITemplate InvisibleTemplate
		{
			get
			{
				return _invisibleTemplate;
			}
			set
			{
				_invisibleTemplate = value;
			}
		}

		/// <summary>
		/// Does nothing, so parsed child markup is never added as controls; only the template
		/// properties are used.
		/// </summary>
		protected override void AddParsedSubObject(Object o) 
		{
		}

		protected override void OnDataBinding(EventArgs e) 
		{
			base.OnDataBinding (e);

			if (!Visible)
			{
				return;
			}

			if (DataSource != null) 
			{
				// Clears old children and their view state so that rebinding does not stack rows
				// or mix in stale state.
				Controls.Clear();
				ClearChildViewState();
				
				IEnumerator enumerator = DataSource.GetEnumerator();
				int i;
				// Rows past PageSize are skipped, and the count actually built is stored so
				// CreateChildControls can rebuild the same number of rows on postback.
				for (i = 0; enumerator.MoveNext() && i < _pageSize; i++) 
				{
					RepeaterItem item = new RepeaterItem(i, enumerator.Current);
					InvisibleItem invisible = new InvisibleItem(i, enumerator.Current);

					ItemTemplate.InstantiateIn(item);
					// Each row gets a RepeaterItem and an InvisibleItem with the same index, added
					// in turn; both templates must be set or this throws.
					InvisibleTemplate.InstantiateIn(invisible);
					Controls.Add(item);
					Controls.Add(invisible);
					item.DataBind();
					invisible.DataBind();
				}	                        
				
				ChildControlsCreated = true;
				ViewState["NumItems"] = i;
			}
		}

		protected override bool OnBubbleEvent(object sender, EventArgs args)
		{
			// With no handler name the event is still marked handled, so it never bubbles further
			// up.
			if (_itemCommandName == null) {
				return true;
			}

			if ( sender.GetType() == typeof(System.Web.UI.MobileControls.Command) ) { 
				Control MobileControlParent = Parent;

				// Walks up to the nearest MobilePage or MobileUserControl, whose public method of
				// that name receives (this, IteratorCommandEventArgs).
				while ((!(MobileControlParent is MobilePage)) && (!(MobileControlParent is MobileUserControl))) {
					MobileControlParent = MobileControlParent.Parent;
				}

				MethodInfo method = MobileControlParent.GetType().GetMethod(_itemCommandName);
				if (method == null) {
					throw new Exception("Could not find method " + _itemCommandName);
				}

				Control itemSource = (Control)sender;
				// Climbs from the Command to its row to get the row index; the walk expects the
				// sender to sit inside a RepeaterItem.
				while (itemSource.GetType() != typeof(RepeaterItem)) {
					itemSource = itemSource.Parent;
				}

				try
				{
					method.Invoke( MobileControlParent, new object[] { this, new IteratorCommandEventArgs(((RepeaterItem)itemSource).ItemIndex, (Control)sender) } );
				}
				catch (Exception ex)
				{
					// Unwraps the reflection wrapper so callers see the handler's own exception; a
					// ThreadAbortException, as raised by a response redirect, is swallowed.
					while (ex != null && ex.GetType() == typeof(TargetInvocationException))
						ex = ex.InnerException;

					if (ex.GetType() == typeof(System.Threading.ThreadAbortException))
					{
						return true;
					}
					else
					{
						throw ex;
					}
				}											    
			}
			
			return true;
		}

		protected override void Render(HtmlTextWriter output) 
		{
			this.Adapter.Render(output);
		}

		protected override void CreateChildControls() 
		{
			if (!Visible)
			{
				return;
			}

			object o = ViewState["NumItems"];

			if (o != null) {
				Controls.Clear();
				int numItems = (int)o;
				// Rebuilds empty rows from the stored count on postback so child controls and
				// their view state line up with the first rendering; the data items are null here.
				for (int j = 0; (j < numItems) && (j < _pageSize); j++) 
				{                    
					RepeaterItem item = new RepeaterItem(j, null);
					InvisibleItem invisible = new InvisibleItem(j, null);

					ItemTemplate.InstantiateIn(item);
					InvisibleTemplate.InstantiateIn(invisible);
					Controls.Add(item);
					Controls.Add(invisible);
				}

			}
		}

		#endregion
	}

public class IteratorCommandEventArgs : EventArgs
{
	int _selectedIndex;
	Control _commandSource;

	public int SelectedIndex
	{
		get { return _selectedIndex; }
	}

	public Control CommandSource
	{
		get { return _commandSource; }
	}	

	public IteratorCommandEventArgs(int index, Control commandSource)
	{
		_selectedIndex = index;
		_commandSource = commandSource;
	}
}

public class RepeaterItem : Control, INamingContainer
{
	private int _itemIndex;
	private object _dataItem;

	public RepeaterItem(int itemIndex, object dataItem)
	{
		_itemIndex = itemIndex;
		_dataItem = dataItem;
	}

	/// <summary>
	/// Children are bound only once, even if DataBind is called again.
	/// </summary>
	bool _binded = false;

	public override void DataBind() 
	{
		OnDataBinding(System.EventArgs.Empty);
		
		if (!_binded) {
			foreach (Control child in Controls) 
			{
				child.DataBind();
			}
			
			_binded = true;
		}
	}

	/// <summary>
	/// This method is used to get the object of the underlying datasource
	/// that is bound to the current Repeater item. 
	/// It returns an Object instead of a DataRowView that other DataGrids use,since the repeater can be bound to
	/// any datasource that implements IEnumerable. 
	/// </summary>
	public object DataItem 
	{
		get 
		{
			return _dataItem;
		}
	}
	/// <summary>
	/// This method is used to decide the Index position of the current RepeaterItem. 
	/// The numbering starts from 0.
	/// </summary>
	public int ItemIndex 
	{
		get 
		{
			return _itemIndex;
		}
	}
}

public class InvisibleItem : Control, INamingContainer
{
	private int _itemIndex;
	private object _dataItem;

	public InvisibleItem(int itemIndex, object dataItem)
	{
		_itemIndex = itemIndex;
		_dataItem = dataItem;
	}

	bool _binded = false;

	public override void DataBind() 
	{
		OnDataBinding(System.EventArgs.Empty);
		
		if (!_binded) {
			foreach (Control child in Controls) 
			{
				child.DataBind();
			}
			
			_binded = true;
		}
	}

	/// <summary>
	/// Renders nothing; its template's controls exist only for their state and data.
	/// </summary>
	protected override void Render(HtmlTextWriter writer) {}

	/// <summary>
	/// This method is used to get the object of the underlying datasource
	/// that is bound to the current Repeater item. 
	/// It returns an Object instead of a DataRowView that other DataGrids use,since the repeater can be bound to
	/// any datasource that implements IEnumerable. 
	/// </summary>
	public object DataItem 
	{
		get 
		{
			return _dataItem;
		}
	}
	/// <summary>
	/// This method is used to decide the Index position of the current RepeaterItem. 
	/// The numbering starts from 0.
	/// </summary>
	public int ItemIndex 
	{
		get 
		{
			return _itemIndex;
		}
	}
}


}
