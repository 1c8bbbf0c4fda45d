/*
 * Holds a label, checked state and arbitrary value for one selectable item.
 */
using System;

namespace MPA.Shared
{
    public class CheckBoxSelectionItem : ICloneable
    {


        public string Label { get; set; }


        public bool IsChecked { get; set; }


        public object Value { get; set; }


		#region ICloneable

		public object Clone()
		{
			// Shallow copy: a reference-type Value is shared by the original and its clone.
			return this.MemberwiseClone();
		}
		#endregion

		public override string ToString()
		{
			if (Label != null)
				return Label;
			else if (Value != null)
				return Value.ToString();
			return base.ToString();
		}

	}
}
