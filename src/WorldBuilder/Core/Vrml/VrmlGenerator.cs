/*
 * Holds a text template for a world description file with %KEY% placeholders and fills them one
 * key at a time. Text is completed by repeated InsertData calls, one key per call. The optional
 * multiuser block is a second template that can itself be substituted into the
 * %MULTIUSER_PROTOCOL% slot.
 */
using System;

namespace WorldBuilder.Core.Vrml
{
    public static class VrmlGenerator
    {
        public const string VRML_FILE_ENDING = ".vrml";
        //Content Keys
        public const string DOMAIN_KEY               = "%DOMAIN%";
        public const string LOCATION_FILE_NAME       = "%LOCATION_FILE_NAME%";
        public const string CREATOR_NAME             = "%CREATOR_NAME%";
        public const string CREATOR_LEGAL_NOTICE_KEY = "%CREATOR_LEGAL_NOTICE%";
        public const string CREATOR_COPYRIGHT_KEY    = "%CREATOR_COPYRIGHT%";
        public const string MULTIUSER_PROTOCOL       = "%MULTIUSER_PROTOCOL%";
        public const string MULTIUSER_ADDRESS        = "%MULTIUSER_ADDRESS%";
        public const string MULTIUSER_PORT           = "%MULTIUSER_PORT%";
        public const string NAME                     = "%NAME%";
        public const string DESCRIPTION              = "%DESCRIPTION%";

        /// <summary>
        /// %DOMAIN% appears twice, in rootDomain and in front of the location file name; one
        /// InsertData call replaces both.
        /// </summary>
        public const string VRML_ORIGINAL =
        "<vrml version=\"2.0\">\r\n" +
        "<rootDomain>%DOMAIN%</rootDomain>\r\n" +
        "<creatorInfo>\r\n" +
        "<name>%CREATOR_NAME%</name>\r\n" +
        "<legalNotice type=\"Text\">%CREATOR_LEGAL_NOTICE%</legalNotice>\r\n" +
        "<copyright>%CREATOR_COPYRIGHT%</copyright>\r\n" +
        "</creatorInfo>\r\n" +
        "<protocol name=\"WORLD_BUILDER_PROTOCOL\" version=\"1\">\r\n" +
        "<locationPath>%DOMAIN%/%LOCATION_FILE_NAME%</locationPath>\r\n" +
        "</protocol>\r\n" +
        " \r\n" +
        "    %MULTIUSER_PROTOCOL%\r\n" +
        "<protocol name=\"META_INFO\" version=\"1\" optional=\"true\">\r\n" +
        "<name>%NAME%</name>\r\n" +
        "<description>%DESCRIPTION%</description>\r\n" +
        "</protocol>\r\n" +
        "</vrml>";

        /// <summary>
        /// Replace only sees keys already present in its input, so once this block fills
        /// %MULTIUSER_PROTOCOL%, its address and port keys must be replaced afterward (or in this
        /// block beforehand).
        /// </summary>
        public const string VRML_MULTIUSER_PROTOCOL =
        "<protocol name=\"HMUS\">\r\n" +
        "<host>%MULTIUSER_ADDRESS%</host>\r\n" +
        "<port>%MULTIUSER_PORT%</port>\r\n" +
        "</protocol>\r\n" +
        " \r\n";

        /// <summary>
        /// Replaces every occurrence of key with value. For the domain, one trailing slash or
        /// backslash is dropped because the template adds its own '/'. A domain ending in '/'
        /// therefore gives domain/file rather than domain//file. Only a single character is
        /// removed.
        /// </summary>
        public static string InsertData(string original, string key, string value)
        {
            if(key == DOMAIN_KEY && !string.IsNullOrEmpty(value))
            {
                //check if end with '\\' or '/' and remove it
                if(value.EndsWith('/') || value.EndsWith('\\'))
                {
                    value = value.Substring(0, value.Length - 1);
                }
            }
            return original.Replace(key, value);
        }
    }
}
