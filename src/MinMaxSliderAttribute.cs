/*
 * Field attribute that stores slider bounds rounded to one decimal, e.g. 2.36 gives Round(23.6)/10
 * = 2.4.
 */
using UnityEngine;
using System;

[AttributeUsage (AttributeTargets.Field)]
public class MinMaxSliderAttribute : PropertyAttribute {
	public readonly float min;
	public readonly float max;

	// Round numbers to 1 decimal places
	public MinMaxSliderAttribute (float min, float max) {
		this.min = Mathf.Round (min * 10) / 10;
		this.max = Mathf.Round (max * 10) / 10;
	}
}
