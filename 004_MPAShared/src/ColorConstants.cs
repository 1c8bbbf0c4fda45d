/*
 * Supplies chart colors through one shared ColorConstants instance, created once when
 * ColorConstantsProvider is first used. The two single default colors are looked up in the running
 * WPF application's resources on each read, so they need Application.Current with those keys
 * present. The three palettes are fixed eight-color lists built per instance.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace MPA.Shared
{
	public static class ColorConstantsProvider
	{

		public static ColorConstants CurrentColorConstants
		{
			get { return _CurrentColorConstants; }
		}
		/// <summary>
		/// Static initializer, so every caller of CurrentColorConstants gets the same instance.
		/// </summary>
		private static ColorConstants _CurrentColorConstants = new ColorConstants();
	}
	public class ColorConstants
	{
		public Color DefaultColumnChartColor
		{
			// The cast throws if the resource is missing or holds a type other than Color.
			get { return (Color)System.Windows.Application.Current.Resources["PrimaryHueMidColor"]; }
		}

		public Color DefaultCustomColumnChartColor
		{
			get { return (Color)System.Windows.Application.Current.Resources["PrimaryDarkGreyColor"]; }
		}
		public List<Color> ColorBlindChartColors
		{
			// Returns the stored list itself, so changes made by a caller are seen by every later
			// reader of the shared instance.
			get { return _ColorBlindChartColors; }
		}

		public List<Color> DefaultChartColors
		{
			get { return _DefaultChartColors; }
		}
        public List<Color> DefaultCustomChartColors
        {
            get { return _DefaultCustomChartColors; }
        }

        private List<Color> _ColorBlindChartColors = new List<Color>()
        {
            Color.FromRgb (0x61, 0x42, 0x9A),
            Color.FromRgb (0x56, 0xAE, 0x6A),
            Color.FromRgb (0xC2, 0x6A, 0xBB),
            Color.FromRgb (0xAC, 0x9C, 0x3D),
            Color.FromRgb (0x4A, 0x78, 0x25),
            Color.FromRgb (0xBA, 0x54, 0x3D),
            Color.FromRgb (0x57, 0x94, 0xD7),
            Color.FromRgb (0xB4, 0x3F, 0x69)
        };

        private List<Color> _DefaultChartColors = new List<Color>()
        {
			Color.FromRgb(0x00, 0x66, 0x84),
			Color.FromRgb(0xFF, 0x8E, 0x46),
			Color.FromRgb(0x00, 0xD2, 0x55),
			Color.FromRgb(0xE5, 0x6E, 0xFF),
			Color.FromRgb(0x9E, 0x69, 0x30),
			Color.FromRgb(0xD4, 0xC9, 0x49),
			Color.FromRgb(0x84, 0xAC, 0xFF),
			Color.FromRgb(0xB4, 0x30, 0x1C)
      };

        private List<Color> _DefaultCustomChartColors = new List<Color>()
        {
			Color.FromRgb(0x1E, 0x1E, 0x1E),
			Color.FromRgb(0x3C, 0x3C, 0x3C),
			Color.FromRgb(0x5A, 0x5A, 0x5A),
			Color.FromRgb(0x78, 0x78, 0x78),
			Color.FromRgb(0x96, 0x96, 0x96),
			Color.FromRgb(0xB4, 0xB4, 0xB4),
			Color.FromRgb(0xD2, 0xD2, 0xD2),
			Color.FromRgb(0xE6, 0xE6, 0xE6)
		};
    }
}
