using uDTM.DataTypes;

namespace uDTM.Common
{
    /// <summary>
    /// What the DTM knows about itself: its state, its data set state and the user.
    /// </summary>
    public class DtmInfo
    {
        public DTMState StateMachine { get; set; }

        /// <summary>
        /// One of the DtmDataState values, e.g. DtmDataState.AllDataLoaded.
        /// </summary>
        public string DtmDataState { get; set; }

        public UserInfo UserInfo { get; set; }
    }

    public class UserInfo
    {
        public FdtUserInformation FDTUserInformation { get; set; }
    }

    public class FdtUserInformation
    {
        public UserLevel UserLevel { get; set; }
    }

    /// <summary>
    /// The FDT user roles; ToString gives the role's name as the frame application sends it.
    /// </summary>
    public enum UserLevel
    {
        planningEngineer,
        @operator,
        observer,
        maintenance,
        Administrator
    }
}
