/*
 * Data-free marker attribute that can be placed only on properties.
 */
using System;

namespace ZalleLor.DotNet.XPSetup
{
	[AttributeUsage(AttributeTargets.Property)]
	public class NoDbFieldAttribute : System.Attribute 
		{
		public NoDbFieldAttribute()
			{
			}
		}
}
