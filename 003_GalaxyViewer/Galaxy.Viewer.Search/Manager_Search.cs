/*
 * Receives search replies for people, planets and groups and hands their result arrays to the open
 * search window. Each handler looks the window up by its registered name, then shows it and brings
 * it to the front before filling it. If no such window exists, the reply is dropped.
 */
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;

namespace Galaxy.Viewer.Search
{
    internal class Manager_Search : ManagerBase
    {
        internal Manager_Search()
        {
        }

        internal void Results_People(BaseTaskEventArgs e)
        {
            // The reply object travels in PassObject and is cast to the matching response type.
            NetResponse_UserSearch resp = e.PassObject as NetResponse_UserSearch;
            Form_Search form = Manager.GUI.Form_GetInstance(Form_Search.form_name) as Form_Search;

            if (form != null)
            {
                // The window is made visible first, since its close button only hides it.
                form.cVisible = true;
                UIGlobals.EventManager.InvokeFormBringToFront(form);
                form.Results_People(resp.Results);
            }
        }

        internal void Results_Planets(BaseTaskEventArgs e)
        {
            NetResponse_PlanetSearch resp = e.PassObject as NetResponse_PlanetSearch;
            Form_Search form = Manager.GUI.Form_GetInstance(Form_Search.form_name) as Form_Search;

            if (form != null)
            {
                form.cVisible = true;
                UIGlobals.EventManager.InvokeFormBringToFront(form);
                form.Results_Planets(resp.Results);
            }
        }

        internal void Results_SocialGroups(BaseTaskEventArgs e)
        {
            NetResponse_SocialGroupSearch resp = e.PassObject as NetResponse_SocialGroupSearch;
            Form_Search form = Manager.GUI.Form_GetInstance(Form_Search.form_name) as Form_Search;

            if (form != null)
            {
                form.cVisible = true;
                UIGlobals.EventManager.InvokeFormBringToFront(form);
                form.Results_SocialGroups(resp.Results);
            }
        }

        internal void Results_Places(BaseTaskEventArgs e)
        {
        }
    }
}
