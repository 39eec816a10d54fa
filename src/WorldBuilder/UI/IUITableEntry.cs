/*
 * Contract for one table row: it holds a selection state, can be set to a new state, and returns
 * its data object as T.
 */
namespace WorldBuilder.UI
{

    public interface IUITableEntry
    {

        /// <summary>
        /// Undefined is zero, so a default-initialized state reads as Undefined and not as
        /// NotSelected.
        /// </summary>
        public enum SelectedStates
        {
            Undefined = 0,
            NotSelected = 1,
            Selected = 2
        }

        SelectedStates SelectedState { get; }
        T DataAs<T>() where T : class;
        void SetSelectedState(SelectedStates state);
    }
}
