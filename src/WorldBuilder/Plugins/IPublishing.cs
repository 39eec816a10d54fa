/*
 * Publishing plugin contract: a name, an icon with a colored flag, and the type of its publishing
 * target. It opens target creation or editing and creates the process that publishes an export to
 * a target.
 */
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.Publishing;
using System;

namespace WorldBuilder.Plugins
{
    public interface IPublishing
    {
        string PluginName { get; }
        Texture2D Icon { get; }
        bool IconIsColored { get; }
        Type PublishingTargetType { get; }
        void OpenCreatePublishingTarget();
        void OpenEditPublishingTarget(PublishingTarget publishingTarget);

        Process CreatePublishProcess(Export export, PublishingTarget publishingTarget);
    }
}
