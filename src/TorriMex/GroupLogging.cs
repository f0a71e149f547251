namespace TorriMex
{
    /// <summary>
    /// Sent to the platform as its number.
    /// </summary>
    public enum GroupLoggingState
    {
        Off = 0,
        On  = 1
    }

    /// <summary>
    /// One logging group. GroupLoggingScreen shows the public properties in a DataGrid, where
    /// only the state can be edited; an edit marks the group for saving.
    /// </summary>
    public class GroupLogging
    {
        private GroupLoggingState _state;
        public bool bNeedsSaving;

        public GroupLogging(string name, int id, GroupLoggingState state)
        {
            this.name = name;
            this.id = id;
            _state = state;
        }

        public string name { get; }
        public int id { get; }

        public GroupLoggingState state
        {
            get { return _state; }
            set
            {
                _state = value;
                bNeedsSaving = true;
            }
        }
    }
}
