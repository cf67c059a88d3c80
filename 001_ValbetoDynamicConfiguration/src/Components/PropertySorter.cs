 /*
  * Orders properties by ascending OrderNumber, as a comparer to pass to a sort.
  */
 using System;
 using System.Collections.Generic;

 namespace Valbeto.DynamicConfiguration.Components
 {
	public class PropertySorter : Comparer<Property>
	{
		public override int Compare(Property x, Property y)
		{
			return x.OrderNumber.CompareTo(y.OrderNumber);
		}
	}
 }
