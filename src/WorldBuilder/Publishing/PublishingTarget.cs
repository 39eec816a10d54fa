/*
 * Abstract base holding a publishing target's name, description and domain; Json.NET writes the
 * protected fields under plain names and skips the public getters.
 */
namespace WorldBuilder.Publishing
{
    public abstract class PublishingTarget
    {
        [Newtonsoft.Json.JsonIgnore] public string Name => m_Name;
        [Newtonsoft.Json.JsonProperty("Name")] protected string m_Name;
        [Newtonsoft.Json.JsonIgnore] public string Description => m_Description;
        [Newtonsoft.Json.JsonProperty("Description")] protected string m_Description;
        [Newtonsoft.Json.JsonIgnore] public string Domain => m_Domain;
        [Newtonsoft.Json.JsonProperty("Domain")] protected string m_Domain;

        /// <summary>
        /// Overwrites all three fields together, nulls included.
        /// </summary>
        public void ChangeBasic(string name, string description, string domain)
        {
            m_Name = name;
            m_Description = description;
            m_Domain = domain;
        }
    }
}
