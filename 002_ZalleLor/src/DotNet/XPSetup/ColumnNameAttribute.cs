/*
 * Attribute carrying a column name for the member it marks, read back through Value.
 */
using System;

namespace ZalleLor.DotNet.XPSetup
{
	public class ColumnNameAttribute: Attribute
	{
		private string value;

		public ColumnNameAttribute(string name)
		{
			this.value = name;
		}

		public string Value
		{
			get { return value; }
		}
	}
}
