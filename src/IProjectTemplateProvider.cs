/// <summary>
/// Creates a process that gets a project template path.
/// </summary>
public interface IProjectTemplateProvider
{
    WorldBuilder.Core.Processes.GetProjectTemplatePathProcess CreateGetProjectTemplatePathProcess();
}
