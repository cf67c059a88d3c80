 /*
  * Orders property groups by ascending OrderNumber, for use as a comparer when sorting.
  */
 using System;
 using System.Collections.Generic;

 namespace Valbeto.DynamicConfiguration.Components
 {
	public class PropertyGroupSorter : Comparer<PropertyGroup>
	{
		public override int Compare(PropertyGroup x, PropertyGroup y)
		{
			return x.OrderNumber.CompareTo(y.OrderNumber);
		}
	}
 }
