/*
 * Drives RecordList through NameList, a minimal subclass whose Current reads either _data at
 * _currentRowNumber or the first column of the reader. The tests cover in-memory edits that keep
 * the current row, positioning and Eof, and the StartIteration/MoveNext/EndIteration pairing that
 * refuses nesting and edits. They also cover forward-only lists over a data reader and binary
 * serialization round trips.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using BridaNia.HubEdition.RuntimePlatform.Db;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	[Serializable]
	public class NameRecord : IRecord
	{
		public string Name;
		public NameRecord(string name) { Name = name; }
		public IRecord Duplicate() { return new NameRecord(Name); }
	}

	/// <summary>The smallest generated list: Current is the list's element or the reader's row.</summary>
	[Serializable]
	public class NameList : RecordList
	{
		/// <summary>
		/// No transaction is passed, so these lists work only in memory or over a DataTable reader.
		/// </summary>
		public NameList() : base((IDbTransaction) null) {}
		/// <summary>
		/// Deserialization constructor that BinaryFormatter calls in RoundTrip; it passes the
		/// stored state to the base class.
		/// </summary>
		protected NameList(SerializationInfo info, StreamingContext context) : base(info, context) {}
		public override object Current {
			get {
				// Without in-memory data, Current comes from column 0 of the reader, or is null
				// when there is no reader. With data, a row past the end gives null.
				if (_data == null)
					return _reader == null ? null : new NameRecord((string) _reader[0]);
				return _currentRowNumber < _data.Count ? _data[_currentRowNumber] : null;
			}
		}
		/// <summary>
		/// A shallow copy, so the clone shares _data and _reader with the original.
		/// </summary>
		public override RecordList Duplicate() { return (RecordList) MemberwiseClone(); }
		/// <summary>
		/// Read and the recursive hooks do nothing, so only the base class's list and reader
		/// handling is exercised.
		/// </summary>
		public override void Read() {}
		public override void RecursiveReset() {}
		public override void InternalRecursiveSave() {}
	}

	[TestFixture]
	public class RuntimeRecordListTests
	{
		private static NameList List(params string[] names)
		{
			NameList list = new NameList();
			foreach (string name in names)
				list.Append(new NameRecord(name));
			return list;
		}

		private static string CurrentName(RecordList list) { return ((NameRecord) list.Current).Name; }

		/// <summary>
		/// Concatenates the names so a single string such as "xbc" checks both order and contents,
		/// inside the start/end pair the base class enforces.
		/// </summary>
		private static string Iterate(RecordList list)
		{
			string names = "";
			list.StartIteration();
			while (list.MoveNext())
				names += CurrentName(list);
			list.EndIteration();
			return names;
		}

		[Test]
		public void AppendInsertRemoveIterate()
		{
			NameList list = List("a", "b", "c");
			// Inserting at 1 gives a, x, b, c; removing 0 then leaves x, b, c.
			list.Insert(new NameRecord("x"), 1);
			list.Remove(0);
			Assert.AreEqual("xbc", Iterate(list));
		}

		/// <summary>
		/// Insert and Remove keep the current record; removing it moves to the next one, or to the
		/// one before when it was the last. Positions out of range are clamped or ignored.
		/// </summary>
		[Test]
		public void InsertAndRemoveKeepTheCurrentRecord()
		{
			NameList list = List("a", "b", "c");
			list.SetPosition(1);
			// -3 is clamped to 0, ahead of the current b at row 1, so the current row shifts to 2
			// and still points at b.
			list.Insert(new NameRecord("y"), -3);
			Assert.AreEqual(2, list.CurrentRowNumber);
			list.Remove(0);
			Assert.AreEqual("b", CurrentName(list));
			// Removing the current b moves on to c, which followed it.
			list.Remove(1);
			Assert.AreEqual("c", CurrentName(list));
			// c is now the last record, so removing it steps back to a.
			list.Remove(1);
			Assert.AreEqual("a", CurrentName(list));
			// Position 7 is out of range and ignored; removing 0 then empties the list.
			list.Remove(7);
			list.Remove(0);
			Assert.IsTrue(list.Empty);
			Assert.IsTrue(list.Eof);
			// Position 5 is clamped into the empty list, and the new record becomes current.
			list.Insert(new NameRecord("z"), 5);
			Assert.AreEqual("z", CurrentName(list));
			Assert.IsFalse(list.Eof);
		}

		/// <summary>The last record is a record like the others: Eof only past it.</summary>
		[Test]
		public void SetPosition()
		{
			NameList list = List("a", "b", "c");
			list.SetPosition(2);
			Assert.AreEqual("c", CurrentName(list));
			Assert.IsFalse(list.Eof);
			// A position past the end is stored as given, not clamped, and only means Eof; a
			// negative position throws.
			list.SetPosition(5);
			Assert.IsTrue(list.Eof);
			Assert.AreEqual(5, list.CurrentRowNumber);
			Assert.Throws<ArgumentOutOfRangeException>(delegate { list.SetPosition(-1); });
		}

		[Test]
		public void AdvanceStopsOnTheLastRecord()
		{
			NameList list = List("a", "b", "c");
			// Advancing 5 from the start can't be done, so Advance returns false and leaves the
			// list on its last row, 2.
			Assert.IsFalse(list.Advance(5));
			Assert.AreEqual(2, list.CurrentRowNumber);
			list.restoreRecordListState(1, false);
			Assert.AreEqual("b", CurrentName(list));
			// An empty list ends at the first MoveNext and never reads Current.
			Assert.AreEqual("", Iterate(new NameList()));
		}

		[Test]
		public void NestedIterationAndChangesWhileIteratingAreRefused()
		{
			NameList list = List("a", "b");
			// EndIteration without a matching StartIteration is refused, like a nested start.
			// While an iteration is open, Append and Remove throw.
			Assert.Throws<RecursiveIterationException>(delegate { list.EndIteration(); });
			list.StartIteration();
			Assert.Throws<RecursiveIterationException>(delegate { list.StartIteration(); });
			Assert.Throws<InvalidOperationException>(delegate { list.Append(new NameRecord("c")); });
			Assert.Throws<InvalidOperationException>(delegate { list.Remove(0); });
			list.EndIteration();
			// Once EndIteration has run, the list can be iterated again.
			Assert.AreEqual("ab", Iterate(list));
		}

		private static NameList FromReader(params string[] names)
		{
			DataTable table = new DataTable();
			table.Columns.Add("Name", typeof(string));
			foreach (string name in names)
				table.Rows.Add(name);
			NameList list = new NameList();
			// Current's reader branch reads the table rows one at a time, forward only.
			list.Reader = table.CreateDataReader();
			return list;
		}

		/// <summary>A list read from a query only goes forward; an empty result closes at once.</summary>
		[Test]
		public void ReaderLists()
		{
			NameList list = FromReader("a", "b");
			// ReturnedRowCount stays -1 for a reader list that hasn't been read yet.
			Assert.AreEqual(-1, list.ReturnedRowCount);
			Assert.Throws<InvalidOperationException>(delegate { list.Append(new NameRecord("c")); });
			Assert.Throws<InvalidOperationException>(delegate { list.Remove(0); });
			Assert.Throws<InvalidOperationException>(delegate { list.SetPosition(0); });
			string names = "";
			// foreach enumerates the reader's rows, and after the last one Current is null.
			foreach (NameRecord record in list)
				names += record.Name;
			Assert.AreEqual("ab", names);
			Assert.IsNull(list.Current);

			Assert.IsNull(FromReader().Current);
		}

		private static NameList RoundTrip(NameList list)
		{
			// BinaryFormatter writes the whole object graph and rebuilds NameList through its
			// protected constructor.
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			formatter.Serialize(stream, list);
			stream.Position = 0;
			return (NameList) formatter.Deserialize(stream);
		}

		/// <summary>A list read from a query comes back as an empty list in memory.</summary>
		[Test]
		public void SerializationRoundTrip()
		{
			NameList list = List("a", "b", "c");
			list.SetPosition(1);
			NameList copy = RoundTrip(list);
			// The current position survives the trip along with the records.
			Assert.AreEqual("b", CurrentName(copy));
			Assert.AreEqual("abc", Iterate(copy));

			NameList fromReader = RoundTrip(FromReader("a"));
			// The reader's row is not carried over, so the copy reports 0 rows and accepts Append
			// like any in-memory list.
			Assert.AreEqual(0, fromReader.ReturnedRowCount);
			fromReader.Append(new NameRecord("d"));
			Assert.AreEqual("d", Iterate(fromReader));
		}
	}
}
