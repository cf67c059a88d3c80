 /*
  * Compares property values by OrderNumber alone, giving ascending order when used to sort them.
  */
 using System;
 using System.Collections.Generic;

 namespace Valbeto.DynamicConfiguration.Components
 {
	public class PropertyValueSorter : Comparer<PropertyValue>
	{
		public override int Compare(PropertyValue x, PropertyValue y)
		{
			return x.OrderNumber.CompareTo(y.OrderNumber);
		}
	}
 }
