/*
 * Converts between Unity Color values and HsvColor. The Color overload scales each channel by 255
 * and truncates it before calling the double overload. That overload returns S in 0..1 and V
 * divided by 255. ConvertHsvToRgb takes H in degrees and S and V in 0..1.
 */
using System;
using UnityEngine;

public static class HSVUtil
{
	public static HsvColor ConvertRgbToHsv(Color color)
	{
		return ConvertRgbToHsv((int)(color.r * 255f), (int)(color.g * 255f), (int)(color.b * 255f));
	}

	/// <summary>
	/// Example by parameter name: r=255, g=0, b=0 gives delta 255, saturation 1 and hue 0, which is
	/// raised to 360, so H=360-360=0, S=1, V=1.
	/// </summary>
	public static HsvColor ConvertRgbToHsv(double r, double b, double g)
	{
		double hue = 0.0;
		double min = Math.Min(Math.Min(r, g), b);
		double v = Math.Max(Math.Max(r, g), b);
		double delta = v - min;
		double saturation;
		if (v.Equals(0.0))
		{
			saturation = 0.0;
		}
		else
		{
			saturation = delta / v;
		}
		if (saturation.Equals(0.0))
		{
			// Zero saturation, as when the maximum is 0 or all inputs are equal, sets hue 360, so
			// H comes out as 0.
			hue = 360.0;
		}
		else
		{
			if (r.Equals(v))
			{
				hue = (g - b) / delta;
			}
			else if (g.Equals(v))
			{
				hue = 2.0 + (b - r) / delta;
			}
			else if (b.Equals(v))
			{
				hue = 4.0 + (r - g) / delta;
			}
			hue *= 60.0;
			if (hue <= 0.0)
			{
				hue += 360.0;
			}
		}
		return new HsvColor
		{
			H = 360.0 - hue,
			S = saturation,
			V = v / 255.0
		};
	}

	public static Color ConvertHsvToRgb(double h, double s, double v, float alpha)
	{
		double red = 0.0;
		double green = 0.0;
		double blue = 0.0;
		if (s.Equals(0.0))
		{
			red = v;
			green = v;
			blue = v;
		}
		else
		{
			if (h.Equals(360.0))
			{
				h = 0.0;
			}
			else
			{
				h /= 60.0;
			}
			// Example: h=90 becomes 1.5, so sector 1 and fraction 0.5 give red q=v*(1-s/2), green
			// v and blue p; sector 5 and any higher value use the default case.
			int sector = (int)h;
			double fraction = h - (double)sector;
			double p = v * (1.0 - s);
			double q = v * (1.0 - s * fraction);
			double t = v * (1.0 - s * (1.0 - fraction));
			switch (sector)
			{
			case 0:
				red = v;
				green = t;
				blue = p;
				break;
			case 1:
				red = q;
				green = v;
				blue = p;
				break;
			case 2:
				red = p;
				green = v;
				blue = t;
				break;
			case 3:
				red = p;
				green = q;
				blue = v;
				break;
			case 4:
				red = t;
				green = p;
				blue = v;
				break;
			default:
				red = v;
				green = p;
				blue = q;
				break;
			}
		}
		return new Color((float)red, (float)green, (float)blue, alpha);
	}
}
