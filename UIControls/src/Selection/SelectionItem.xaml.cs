/*
 * Plain data holder pairing a display name with an active flag.
 */
namespace UIControls.Selection
{
    public class SelectionItem
    {
        public string Name { get; set; }

        public bool IsActive { get; set; }
    }
}
