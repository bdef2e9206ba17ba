using System.Collections;
using System.Collections.Generic;

namespace SyteTo
{
    /// <summary>
    /// The configurations an MLX controller can be changed to, one MLXConfigItem each. The
    /// configuration data blocks are not part of this code, so the list starts empty.
    /// </summary>
    public sealed class MLXConfigInfo : IEnumerable<MLXConfigItem>
    {
        #region Members

        /// <summary>
        /// The configuration items.
        /// </summary>
        private readonly List<MLXConfigItem> m_configItems = new List<MLXConfigItem>();

        #endregion Members

        #region IEnumerable

        /// <summary>
        /// Enumerates the configuration items.
        /// </summary>
        public IEnumerator<MLXConfigItem> GetEnumerator()
        {
            return m_configItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable
    }
}
