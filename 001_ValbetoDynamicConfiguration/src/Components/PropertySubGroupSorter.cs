 /*
  * Compares property subgroups by OrderNumber alone, so sorting with it puts lower numbers first.
  */
 using System;
 using System.Collections.Generic;

 namespace Valbeto.DynamicConfiguration.Components
 {
	public class PropertySubGroupSorter : Comparer<PropertySubGroup>
	{
		public override int Compare(PropertySubGroup x, PropertySubGroup y)
		{
			return x.OrderNumber.CompareTo(y.OrderNumber);
		}
	}
 }
