/*
 * A closed float range whose constructor sorts its two bounds, with a containment test and linear
 * interpolation from a fraction.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
	/// <summary>
	/// Interval of floats between a min bound and a max bound
	/// </summary>
	public class Interval
	{
		public Interval (float p1, float p2)
		{
			Min = Mathf.Min(p1, p2);
			Max = Mathf.Max(p1, p2);
		}

		public float Min { get; set; }

		public float Max { get; set; }
		
		public bool Contain(float value)
		{
			return Min <= value && value <= Max;
		}
		
		public float GetValue(float value)
		{
			// Maps 0 to Min and 1 to Max, so Interval(2, 10).GetValue(0.25) is 4. Fractions
			// outside 0..1 are not clamped.
			return Min + ((Max - Min) * value);
		}
		
		public override string ToString ()
		{
			return string.Format ("[Interval] {0} .. {1}", Min, Max);
		}
	}
}
