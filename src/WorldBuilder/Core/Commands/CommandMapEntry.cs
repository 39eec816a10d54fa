/*
 * Read-only record that binds a command type to localization keys for its name and description, to
 * a main key with up to two modifiers, and to an optional voice command. All values come from the
 * constructor and are never changed afterwards.
 */
using System;

namespace WorldBuilder.Core.Commands
{
    public class CommandMapEntry
    {
        private Type m_CommandType;
        private string m_NameLocalizationKey;
        private string m_DescriptionLocalizationKey;
        private string m_MainKey;
        private string m_Modifier1;
        private string m_Modifier2;
        private string m_VoiceCommand;

        public Type CommandType => m_CommandType;
        public string NameLocalizationKey => m_NameLocalizationKey;
        public string DescriptionLocalizationKey => m_DescriptionLocalizationKey;
        public string MainKey => m_MainKey;
        public string Modifier1 => m_Modifier1;
        public string Modifier2 => m_Modifier2;
        public string VoiceCommand => m_VoiceCommand;

        /// <summary>
        /// Modifiers and the voice command are null when omitted, so readers of this entry must
        /// allow for missing values.
        /// </summary>
        public CommandMapEntry(Type commandType, string nameLocalizationKey, string descriptionLocalizationKey, string mainKey, string modifier1 = null, string modifier2 = null, string voiceCommand = null)
        {
            m_CommandType = commandType;
            m_NameLocalizationKey = nameLocalizationKey;
            m_DescriptionLocalizationKey = descriptionLocalizationKey;
            m_MainKey = mainKey;
            m_Modifier1 = modifier1;
            m_Modifier2 = modifier2;
            m_VoiceCommand = voiceCommand;
        }
    }
}
