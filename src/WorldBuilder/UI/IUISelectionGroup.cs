/*
 * Contract for a group of selection entries with a current entry and a flag that requires one
 * entry to stay selected.
 */
namespace WorldBuilder.UI
{

    public interface IUISelectionGroup
    {

        /// <summary>
        /// These members use global::IUISelectionEntry, the type in the global namespace, not
        /// WorldBuilder.UI.IUISelectionEntry.
        /// </summary>
        global::IUISelectionEntry SelectedEntry { get; }
        bool IsSelectionRequired { get; }

        void AddEntry(global::IUISelectionEntry entry);
        void RemoveEntry(global::IUISelectionEntry entry);
        void Select(global::IUISelectionEntry entry);

    }
}
