/*
 * Lists group names in two regions, six function sections and then six event sections, with Other
 * declared after both regions.
 */
namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Enums
{
    public enum GroupEnum
    {
        #region Functions

        IFunlineCommandsSection,
        ICardReaderCommandsSection,
        INetWriterCommandsSection,
        IAccessCommandsSection,
        DirectConnectExtendedCommands,
        IAccessEngineAdapter,

        #endregion

        #region Events

        IFunlineEventsSection,
        ICardReaderEventsSection,
        INetWriterEventsSection,
        IAccessEventsSection,
        IMobileEventsSection,
        IConfigurationEventsSection,

        #endregion

        /// <summary>
        /// Values follow declaration order with no explicit numbers, so Other is 12, and inserting
        /// any member above it shifts its value.
        /// </summary>
        Other,
    }
}
