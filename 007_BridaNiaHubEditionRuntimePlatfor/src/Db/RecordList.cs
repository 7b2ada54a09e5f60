using System;
using System.Data;
using System.Collections;
using System.Runtime.Serialization;
using System.Xml;

namespace BridaNia.HubEdition.RuntimePlatform.Db {

	/// <summary>
	/// The base implementation for record list operations.
	/// </summary>
	/// <remarks>
	/// This class name has to be RecordList!! Templates assume that name!!
	/// </remarks>
	[Serializable]
	public abstract class RecordList : IEnumerable, IEnumerator, ISerializable {

		//----------------------------------------------------------------------
        #region Iteration

        protected IDataReader	_reader;
	    /// <summary>
	    /// Zero-based index of the current record, in both reader mode and in-memory mode.
	    /// </summary>
	    protected int	_currentRowNumber;
        public bool _saveRec;
        protected IDbTransaction _transaction;
        
        protected bool _iterating;
        #endregion

		//----------------------------------------------------------------------
        #region Serialization
		
        protected System.Collections.ArrayList _data = new ArrayList();

        /// <summary>
        /// Bof, Eof and Empty start true, so a list that has no reader and no data reads as empty.
        /// </summary>
        protected bool _bof = true;
        
        protected bool _eof = true;

        protected bool _empty = true;

        /// <summary>
        /// Get the recordlist data.
        /// </summary>
        /// <remarks>
        /// This method is to be used exclusively for the Native2CSharpConversor visitors.
        /// Do not use this method in business logic.
        /// </remarks>
        /// <returns>The recordlist data.</returns>
        public System.Collections.ArrayList Data {
            get { return _data; }
        }

        /// <summary>
		/// Do not mark this var as Serializable or the deserialization will not work (I don't know why).
		/// </summary>
		protected string _optimizedFields;

		#endregion

		//----------------------------------------------------------------------
		#region Constructors

		public RecordList(IDisposable obj) {}

        public RecordList(IDbTransaction trans) {
            this._transaction = trans;
        }
		
		/// <summary>
		/// Constructor needed because of ISerializable.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public RecordList(SerializationInfo info, StreamingContext context) {
			
			// These keys must match the names written in GetObjectData. The reader, transaction,
			// iteration flag and OptimizedFields are not serialized, so they are lost on
			// deserialization.
			this._empty = info.GetBoolean("_empty");
			this._eof = info.GetBoolean("_eof");
			this._bof = info.GetBoolean("_bof");
			this._currentRowNumber = info.GetInt32("_currentRowNumber");
			this._data = (System.Collections.ArrayList)info.GetValue("_data", typeof(System.Collections.ArrayList));
            // A null list becomes an empty one, so a deserialized list always works in memory and
            // never from a reader.
            if(this._data == null) {
                this._data = new System.Collections.ArrayList();
            }
            
            this._reader = null;
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("_empty", this._empty);
			info.AddValue("_eof", this._eof);
			info.AddValue("_bof", this._bof);
			info.AddValue("_currentRowNumber", this._currentRowNumber);
			info.AddValue("_data", this._data);
		}
		
		/// <summary>
		/// The current record.
		/// </summary>
		/// <remarks>This property is abstract because the implementation in serializable and in not serializable recordlists is different.</remarks>
		public abstract object Current {
			get;
		}

		/// <summary>
		/// Duplicates the current recordlist.
		/// </summary>
		/// <remarks>This method needs to be abstract because the duplication of lists vs databases are completly different.</remarks>
		/// <returns></returns>
		public abstract RecordList Duplicate();

		#endregion

		//----------------------------------------------------------------------
		#region Reading

		/// <summary>
		/// Sets the underlying datareader.
		/// </summary>
		/// <remarks>
		/// Whenever a new reader is set, we recreate the data array list.  
		/// Otherwise the old one would be serialized together with the new (which is wrong).
		/// </remarks>
		public virtual IDataReader Reader {
			// Setting a reader drops the in-memory list, which switches the list to reader mode.
			// The first row is read at once, so row 0 is loaded when this returns. A null value
			// throws here.
			set {
				this._reader = value;
				this._data = null;
                this._firstRead = true;

				// An empty result closes the reader straight away, which also releases the
				// transaction.
				if (this._reader.Read()) {
					this._eof = false;
					this._bof = true;
					this._empty = false;
					this._currentRowNumber = 0;
				} else {
					this._eof = true;
					this._bof = true;
					this._empty = true;
					this._currentRowNumber = 0;
					this.CloseDataReader();
				} 
			}
		}
		
		public int CurrentRowNumber {
			get {return this._currentRowNumber;}
			// Bof follows the row number, and Eof is always cleared, whatever the value.
			set {this._currentRowNumber = value; this._bof = (this._currentRowNumber == 0); this._eof = false; }
		}

        /// <summary>
        /// Returns -1 in reader mode, because the row count is not known until the reader is
        /// exhausted.
        /// </summary>
        public int ReturnedRowCount {
            get {
                if(this._data != null) {
                    return _data.Count;
                } else {
                    return -1;
                }
            }
        }
        
		public bool Bof {
			get {return this._bof;}
		}

		public bool Eof {
			get {return this._eof;}
		}

		public bool Empty {
			get {return this._empty;}
		}

        public bool Iterating {
            get { return _iterating; }
        }

		/// <summary>
		/// Perform the actual read operation to get the next record and set the EOF.
		/// </summary>
		/// <remarks>
		/// This method could be called "ActualRead". 
		/// The child classes can assume that if this method is called the EOF = false.
		/// </remarks>
		public abstract void Read();

		public virtual void CloseDataReader() {
            // This returns early when there is no reader, so each reader's transaction is released
            // only once.
            if(_reader == null) {
                return;
            }
			if(this._reader != null && !this._reader.IsClosed)
				this._reader.Close();
			this._reader = null;
            DBTransactionManager.Current.ReleaseTransaction(_transaction);
		}

        public string OptimizedFields {
            get { return _optimizedFields; }
            set { _optimizedFields = value; }
        }
		
		#endregion

		//----------------------------------------------------------------------
		#region Writing

		public abstract void RecursiveReset();
		
		/// <summary>
		/// Perform the internal recursive save of the current record.  If this record is not saveable do nothing.
		/// </summary>
		public abstract void InternalRecursiveSave();

		protected virtual void Save() {
			this.InternalRecursiveSave();
		}

		#endregion


		//----------------------------------------------------------------------
        #region Iterating methods

        public virtual void StartIteration() {
            // Iterations cannot be nested on the same list.
            if(_iterating)
                throw new RecursiveIterationException("Detected a recursive iteration over the same recordlist.");

            this._iterating = true;
            // Reset sets the first-read flag, so the first MoveNext stays on the preloaded row
            // instead of skipping it.
            this.Reset();
            
            // preload
            if(!this.Eof)
                this.Read();
        }

        /// <summary>
        /// Finishes an iteration.
        /// </summary>
        public virtual void EndIteration() {
            if(!this._iterating)
                throw new RecursiveIterationException("Called EndIteration while the recordlist was not being iterated...");

            this._iterating = false;

            // The current record is saved before the reader is closed.
            Save();
            CloseDataReader();
        }

        /// <summary>
        /// In reader mode only the row number is reset. The reader is not rewound and the flags
        /// keep their values.
        /// </summary>
        public virtual void Reset() {
            _firstRead = true;
            
            if (this._data != null) {
				// The current record is saved before the flags are recomputed.
				this.Save();
                if (this._data.Count > 0) {
                    this._bof = true;
                    this._eof = false;
                    this._empty = false;
                } else {
                    this._bof = true;
                    this._eof = true;
                    this._empty = true;
                }
            } 

            this._currentRowNumber = 0;
        }

        public virtual bool Advance() {
            if(this._eof)
                return false;

            // use the reader
            if (this._data == null) {    
                // In reader mode, reaching the end closes the reader and releases its transaction.
                if (this._reader != null && !this._reader.IsClosed && this._reader.Read()) {
                    this._currentRowNumber++;
                    this._bof = false;
                } else {
                    this._eof = true;
                    CloseDataReader();                    
                }
            // use the inmemory array list
            } else {
                // In memory, the last row is saved and Eof is set, but the row number does not
                // move. With 3 records at row 2, Advance saves row 2, sets Eof and stays on row 2.
                if (this._currentRowNumber + 1 < this._data.Count) {
                    this.Save();
                    this._currentRowNumber++;
                    this._bof = false;
                } else {
                    this.Save();
                    this._eof = true;       
                }
            }

            return !this._eof; 
        }

        /// <summary>
        /// A zero or negative count does nothing and just reports the current Eof.
        /// </summary>
        public virtual bool Advance(int count) { 
            while (count-- > 0)
                this.Advance();
            return !this._eof;
        }

        public virtual IEnumerator GetEnumerator() {
            // The list is its own enumerator, so every enumeration shares one position.
            return this;
        }

        #endregion

		//----------------------------------------------------------------------
        #region IEnumerator methods

        protected bool _firstRead = true;
        
        public virtual bool MoveNext() {
            // The first call does not advance, because row 0 is already loaded by the Reader
            // setter or by StartIteration.
            if(!this._firstRead)
                this.Advance();
            else
                this._firstRead = false;

            return !this.Eof; 
        }

		#endregion

		//----------------------------------------------------------------------
		#region IList methods

		public virtual void Insert(IRecord record, int position) {
			if (this._data == null) 
				throw new InvalidOperationException("Insert is not a valid operation for database recordlists.");
            if(this._iterating)
                throw new InvalidOperationException("Insert is not a valid operation inside a StartIteration/EndIteration block.");

            // The position is clamped to the range 0..Count. With 3 records, position 7 appends at
            // index 3.
            if(position < 0)
				position = 0;
			if(position > this._data.Count)
				position = this._data.Count;

			if(position == this._data.Count)
				this._data.Add(record.Duplicate());
			else
				this._data.Insert(position, record.Duplicate());

			// Inserting at or before the current row shifts that row's index up by one, so it
			// keeps pointing at the same record.
			if(position <= this._currentRowNumber)
				this._currentRowNumber ++;

			// For the first record in an empty list, the step above has moved the row to 1. This
			// resets it to 0 and loads the new record.
			if(position == 0 && this._data.Count == 1) {
				this._currentRowNumber = 0;
				this.Read();
				this._eof = false;
			} else {
				this._eof = (this._currentRowNumber + 1 == this._data.Count);
			}
			this._bof = (this._currentRowNumber == 0);
			this._empty = false;
		}

		public virtual void Append(IRecord record) {
			if(this._data == null) 
				throw new InvalidOperationException("Append is not a valid operation for database recordlists.");
            if (this._iterating)
                throw new InvalidOperationException("Append is not a valid operation inside a StartIteration/EndIteration block.");

			// Count + 1 is clamped to Count by Insert, so this always appends.
			this.Insert(record, this._data.Count + 1);
		}

		public virtual void Remove(int position) {
            // Eof is captured before Advance can set it, and it is restored at the end unless the
            // list became empty.
            bool currEof = this._eof;
			if (this._data == null) 
				throw new InvalidOperationException("Remove is not valid for database recordlists");
            if (this._iterating)
                throw new InvalidOperationException("Remove is not a valid operation inside a StartIteration/EndIteration block.");
            // An out-of-range position is ignored without an error.
            if (position < 0 || position >= this._data.Count)
				return;
		 
			// Removing the current row first moves off it, which also saves it.
			if(this._currentRowNumber == position)
				this.Advance();

			this._data.RemoveAt(position);
			
			// Removing at or before the current row shifts the index down. With the current row at
			// 2, removing 0 makes it 1.
			if(position <= this._currentRowNumber)
                this._currentRowNumber--;
			if (this._currentRowNumber < 0)
				this._currentRowNumber = 0;
			else {
               this.Read();
               this.Save();
			}
		    
			this._empty = (this._data.Count == 0);
			this._bof = (this._currentRowNumber == 0);

            if(this._empty)
				this._eof=true;
            else
            {
                this._eof=currEof;
            }
		}

		/// <summary>
		/// Sets the record list position.
		/// </summary>
		/// <param name="rownumber"></param>
		public virtual void SetPosition(int rownumber) {
			if(this._data == null) 
				throw new InvalidOperationException("SetPosition is not a valid operation for database recordlists.");
			// A negative row throws. A row past the last index sets Eof but is still stored
			// as the current row.
			if(rownumber < 0)
				throw new ArgumentOutOfRangeException("rowNumber", rownumber, "rowNumber must be 0 or a positive integer value");
            
            if (rownumber < this._data.Count)
            {
                this.Save();
                this._currentRowNumber = rownumber;

                this._bof = (rownumber == 0);
                this._eof = false;
                this.Read();
            }

            //NOTE: IF WE HAVE A RECORDLIST WITH 3 ITEMS AND WE CALL SetPosition(5), WE WILL NOT BE DESERIALIZED (LAZY DESERIALIZATION) 
            //AND THIS WILL RESULT IN A LOSS OF INFORMATION
            else
            {
                this.Save();
                this._currentRowNumber = rownumber;

                this._bof = false;
                this._eof = true;
                this.Read();            
            }
		}
		#endregion
        //----------------------------------------------------------------------
        #region Debug

        public void ToXml(object parent, XmlElement baseElem, string fieldName, int detailLevel)
        {
            // append child
            XmlElement recordListNode = VarValue.AppendChild(baseElem, "Record.List");
            // A detail level of 0 emits only a deferred element. Each nesting level is written
            // with the level reduced by one.
            if (fieldName != null)
                VarValue.AppendAttribute(recordListNode, "debug.field", fieldName);
            // if detailed level is 0, just append something to Expand
            if (detailLevel > 0)
            {
                // append normal attributes

                VarValue.InvokeToXml(Current, this, recordListNode, "Current", detailLevel - 1);

                VarValue.AppendAttribute(recordListNode, "EOF", this.Eof);
                VarValue.AppendAttribute(recordListNode, "BOF", this.Bof);
                VarValue.AppendAttribute(recordListNode, "CurrentRowNumber", this.CurrentRowNumber); 
                VarValue.AppendAttribute(recordListNode, "ReturnedRowCount", this.ReturnedRowCount);
                VarValue.AppendAttribute(recordListNode, "Empty", this.Empty);

                if (_reader == null)
                {
                    // the records
                    if (_data != null)
                    {
                        // At most the first 100 records are written.
                        for (int ii = 0; ii < this._data.Count && ii < 100; ii++)
                        {
                            VarValue.InvokeToXml(this._data[ii], this, recordListNode, "[" + ii + "]", detailLevel - 1);
                        }
                    }
                    // The list is reported as in memory whenever no reader is open.
                    VarValue.AppendAttribute(recordListNode, "debug.inMemory", "true");
                }
                else
                {
                    VarValue.AppendAttribute(recordListNode, "debug.inMemory", "false");
                }
            }
            else
            {
                // append something to the Expanded
                VarValue.AppendDeferredEvaluationElement(recordListNode);
            }
        }

        public void EvaluateFields(VarValue variable, object parent, string baseName, string fields)
        {
            // Only exact lowercase names match. A head of the form "[n]" selects a record by
            // index.
            string head = VarValue.GetHead(fields);
            string tail = VarValue.GetTail(fields);

            variable.Found = false;
            if (head == "current")
            {
                variable.Value = this.Current;
            }
            else if (head == "eof")
            {
                variable.Value = this.Eof;
            }
            else if (head == "bof")
            {
                variable.Value = this.Bof;
            }
            else if (head == "currentrownumber")
            {
                variable.Value = this.CurrentRowNumber;
            }
            else if (head == "returnedrowcount")
            {
                variable.Value = this.ReturnedRowCount;
            }
            else if (head == "empty")
            {
                variable.Value = this.Empty;
            }
            // extract recordindex from text contained inside the brackets
            else if (head.StartsWith("[") && head.EndsWith("]"))
            {
                this.EvaluateRecordAt(variable, head.Substring(1, head.Length - 2));
            }

            // check if tail needs to be evaluated
            if (variable.Found && tail != null)
                variable.EvaluateFields(this, head, tail);
        }


        private void EvaluateRecordAt(VarValue variable, string indexStr)
        {
            variable.Found = false;
            int index;
            try
            {
                // A non-numeric index is evaluated as an expression at the variable's stack level.
                // A null result leaves Found false.
                index = Int32.Parse(indexStr);
            } 
            catch(System.FormatException)                    
            {
                // try to solve expression
                object value = variable.Stack.Evaluate(indexStr, variable.StackLevel);
                if (value == null) {
                    return;
                }
                else {
                    index = (int) value;
                }
            }
            
            // An index outside the list leaves the value unset.
            if (this._data != null && index >= 0 && index < this._data.Count)
            {
                variable.Value = this._data[index];
            }
        }

        #endregion

        /// <summary>
        /// Restores a position by replaying from the start. A row number of 2 preloads row 0 and
        /// then advances twice.
        /// </summary>
        public void restoreRecordListState(int currentRowNumberState, bool eofState)
        {
            try
            {
                this.StartIteration();

                if (eofState)
                    while (!this.Eof)
                        this.Advance();
                else
                    this.Advance(currentRowNumberState);
            }
            finally
            {
                // EndIteration runs even on failure, so the iteration flag is cleared and the
                // reader is closed.
                this.EndIteration();
            }
        }

    }
    //----------------------------------------------------------------------
}
