/*
 * Exposes the list of DropdownItem entries for the projects screen's profile menu.
 */
using System.Collections.Generic;

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    public interface IUIProjectsScreenController
    {

        List<DropdownItem> ProfileMenuItems { get; }

    }
}
