namespace Cylevo.InterMap.Enums
{
    /// <summary>
    /// Zero is NotChecked, so new values start unchecked; Checking sits between it and Checked or
    /// Error.
    /// </summary>
    public enum StorageStates
    {
        NotChecked = 0,
        Checking = 1,
        Checked = 2,
        Error = 3,

        // Имена, под которыми состояния используются в хранилище.
        None = NotChecked,
        Ok = Checked
    }
}
