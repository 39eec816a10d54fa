namespace WorldBuilder.UI
{

    public interface IUISelectionGroup
    {

        IUISelectionEntry SelectedEntry { get; }
        bool IsSelectionRequired { get; }

        void AddEntry(IUISelectionEntry entry);
        void RemoveEntry(IUISelectionEntry entry);
        void Select(IUISelectionEntry entry);

    }
}
