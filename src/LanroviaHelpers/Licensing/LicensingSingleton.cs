/*
 * Gives every licensed feature the same LicensingMgr instance. The instance is created on first
 * request and then cached in a static field.
 */
namespace Jalteren.LanroviaHelpers.Licensing
{
    /// <summary>
    /// This Class provides an instance of the LicensingMgr class.
    /// The instance of the LicensingMgr is to be used by multiple
    /// licensed functionality to avoid multiple instances of the
    /// LicensingMgr from being created.  This steamlines the
    /// verification administration process for the user.
    /// </summary>
    internal class LicensingSingleton
    {
        // SINGLETON INSTANTIAIATION COMPONENTS
        private static LicensingMgr m_licensingMgr;

        #region SINGLETON COMPONENTS -- DO NOT MODIFY
        /// <summary>
        /// Default constructor - can never be used.  This 
        /// class cannot be instantiated
        /// </summary>
        private LicensingSingleton()
        { 
        }

        /// <summary>
        /// Gets the 1 and only instance of the LicensingMgr class
        /// If it is null it will be created.  If it is not null
        /// the original instance will be passed. 
        /// </summary>
        /// <returns>The single instance of the LicensingMgr class</returns>
        internal static LicensingMgr GetInstance()
        {
            // The first call creates the manager. Every later call returns that same object for as
            // long as the static field lives, since nothing here resets it.
            if (m_licensingMgr == null)
            {
                m_licensingMgr = new LicensingMgr();
            }

            return m_licensingMgr;
        }

        #endregion
    }
}
