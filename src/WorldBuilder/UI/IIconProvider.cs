using System.Collections.Generic;

using UnityEngine;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Icons are stored by name through Add. Both getters look up that same name, one returning a
    /// Sprite and the other a Texture2D. GetIconNames lists the names available for lookup.
    /// </summary>
    public interface IIconProvider
    {
        /// <summary>
        /// Add a new icon to the icons.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="icon"></param>
        void Add(string name, Sprite icon);


        /// <summary>
        /// Get an icon by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        Sprite GetIconSpriteByName(string name);


        /// <summary>
        /// Get an icon as a texture by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        Texture2D GetIconByName(string name);


        /// <summary>
        /// Get a list of all available icon names.
        /// </summary>
        /// <returns></returns>
        List<string> GetIconNames();
    }
}
