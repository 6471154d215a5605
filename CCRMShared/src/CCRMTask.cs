/*
 * Holds one pending task as plain settable properties, which CCRMTasks writes to, and reads back
 * from, same-named XML elements.
 */
namespace CCRMShared
{
    public class CCRMTask
    {
        public string TaskId {  get; set; }
        public string Command {  get; set; }
        public string DocumentId {  get; set; }
        public string DocumentStoreId {  get; set; }
        public string FileName {  get; set; }
        public bool ReadOnly {  get; set; }
        public string OriginalChecksum { get; set; }
    }
}
