/*
 * An authorization attribute whose two constructor arguments name appSettings keys: one that can
 * switch the check off, and one that lists the allowed directory groups. Each request reads both
 * settings anew. It parses the Basic header with Defender.ParseBasicCredentials and asks
 * ADFunctionality for the user's groups.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using EMS.Impl.Helpers;
using SpExec.Enterprise.ADSync.Common;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Core;

namespace Enterprise.ServiceCommon.Authentication
{
    /// <summary>
    /// Lets a request through when the disable setting is true; else only a request whose Basic
    /// credentials belong to a member of one of the groups that the groups setting lists
    /// (separated by ',' or ';').
    /// </summary>
    public class AuthorizeWithGroupNamesWithDisableOption : AuthorizeAttribute
    {
        private readonly string _GroupsSettingKey;
        private readonly string _DisableSettingKey;

        public AuthorizeWithGroupNamesWithDisableOption(string groupsSettingKey, string disableSettingKey)
        {
            _GroupsSettingKey = groupsSettingKey;
            _DisableSettingKey = disableSettingKey;
        }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            // Only a value that bool.TryParse accepts as true, in any casing, switches checks off;
            // a missing or unparsable value keeps them on.
            if (bool.TryParse(ConfigurationManager.AppSettings[_DisableSettingKey], out var disabled) && disabled)
            {
                return true;
            }

            var authorization = actionContext.Request.Headers.Authorization;
            var credentials = Defender.ParseBasicCredentials(authorization?.ToString());
            if (credentials == null)
            {
                // No header, another scheme or malformed Basic data denies the request.
                return false;
            }

            // A missing groups setting yields no groups, so nobody passes; "Editors; Admins"
            // yields Editors and Admins after trimming.
            var authorizedGroups = (ConfigurationManager.AppSettings[_GroupsSettingKey] ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(g => g.Trim());
            try
            {
                var userGroups = ObjectFactory.GetInstance<ADFunctionality>().GetGroupsContainingUser(credentials[0], credentials[1]);
                // Group names match case-insensitively, and one shared group is enough.
                return userGroups.Intersect(authorizedGroups, StringComparer.OrdinalIgnoreCase).Any();
            }
            catch (Exception ex)
            {
                // A directory lookup failure is logged and denies the request.
                Trace.LogError(ex);
                return false;
            }
        }
    }
}
