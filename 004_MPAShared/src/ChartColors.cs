using System.Collections.Generic;

namespace MPA.Shared
{

    /// <summary>
    /// Class holding chart colors for use in diagrams.
    /// The difference to the System.Windows.Media.Color Object and the System.Drawing.Color Object is, 
    /// that the Object is serializable due to packing it in a list  of objects
    /// </summary>
    #region Attributes
    [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Binary)]
    [System.Serializable]
    #endregion
    public class ChartColors
    {
        #region Properties
        /// <summary>
        /// Stored as System.Drawing.Color so the object can be saved as a binary setting.
        /// </summary>
        private List<System.Drawing.Color> _ColorList;

		/// <summary>
		/// Reading before any assignment throws, because the backing list starts out null.
		/// </summary>
		public List<System.Windows.Media.Color> ColorList
		{
			get 
            {
				List<System.Windows.Media.Color> _tmpList = new List<System.Windows.Media.Color>();
				foreach (System.Drawing.Color _color in _ColorList)
					_tmpList.Add (System.Windows.Media.Color.FromArgb (_color.A, _color.R, _color.G, _color.B));
				// Each read returns a fresh list, so editing it leaves the stored colours
				// unchanged; assign the list back to keep changes.
				return new List<System.Windows.Media.Color>(_tmpList);
			}
			set 
            {
				List<System.Drawing.Color> _tmpList = new List<System.Drawing.Color>();
				foreach (System.Windows.Media.Color _color in value)
					_tmpList.Add (System.Drawing.Color.FromArgb (_color.A, _color.R, _color.G, _color.B));
				// The incoming list is copied, so later changes to the caller's list are not
				// stored.
				this._ColorList = new List<System.Drawing.Color>(_tmpList);
			}
		}
		#endregion
	}
}
