using System;

namespace Ibe200.Database
{
	/// <summary>
	/// A record definition: a segment tag and its fields.
	/// </summary>
	internal class RecordDef: CloneableBase
	{
		private string _recordName;
		private Core.ObjectList _fields = new Core.ObjectList();

		public RecordDef(String sSegmentTag)
		{
			_recordName = sSegmentTag;
		}

		public String GetRecordName()
		  {
				return _recordName;
		  }
		public Core.ObjectList GetFields()
		{
			return _fields;
		}

		public void AddField( ParseState omElement )
		  {
				_fields.Add( omElement );
		  }
	}
}
