using UnityEngine;
using pellavel.unity;
using rpg.ui;
using rpg.game;

namespace rpg
{
    /// <summary>
    /// Each method takes at most one argument, which is the shape a UnityEvent can call when bound
    /// in the inspector.
    /// </summary>
    public class ActionHelper : MonoBehaviour
    {
        public void CreateEffect(AutoEffect effect)
        {
            AutoEffect.Create(effect, transform);
        }

        public void CreateEffectLocal(AutoEffect effect)
        {
            AutoEffect.CreateParented(effect, transform);
        }

        /// <summary>
        /// Spawns at this transform's position. The rotation is dropped when the prefab's
        /// _IgnoreRotation is set, and a null prefab spawns nothing.
        /// </summary>
        public void CreateEffect(AutoEffectRPG effect)
        {
            AutoEffectRPG.Create(effect, transform);
        }

        public void Destroy()
        {
            ObjectHelper.Destroy(this);
        }

        public void Destroy(GameObject go)
        {
            // Unity's bool check skips both null and already destroyed objects.
            if(go) {
                ObjectHelper.Destroy(go);
            }
        }

        public void Play3DSound(AudioClip clip)
        {
            Sound.PlaySoundAtPoint(clip, transform.position, 0.0f);
        }

        public void BuildNavigation_Vertical(GameObject go)
        {
            NavigationBuilder.Create(go).BuildNavigation(NavigationBuilder.NavigationMode.Vertical, 0);
        }

        /// <summary>
        /// The stored parameter is used by the next SendClientEvent only, which clears it. Set it
        /// again before every send that needs one.
        /// </summary>
        public void SetClientEventParam(string param)
        {
            m_param = param;
        }

        public void SendClientEvent(string eventName)
        {
            ClientEvents.SendEvent(eventName, m_param);
            m_param = null;
        }

        public void Path_MoveToPoint(Transform t)
        {
            var agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
            // Nothing changes without a NavMeshAgent, or when no path to the point can be
            // computed. The agent then keeps its current path.
            if (!agent) return;

            var path = new UnityEngine.AI.NavMeshPath();
            if(!agent.CalculatePath(t.position, path)) return;
            agent.SetPath(path);
            // Clears any earlier stop so the new path is actually followed.
            agent.isStopped = false;
        }

        public void LoadTutorial()
        {
            App.LoadTutorial();
        }

        public void GetUpHero()
        {
            Gameplay.PerformGameAction((g) => {
                g.hero.GetUp();
            });
        }

        public void SendGameEvent_Damage(float damage)
        {
            var obj = GetComponent<rpg.gameobject.GameItemObject>();
            // Does nothing when this object has no GameItemObject. Otherwise it sends the die
            // event for its loid with Attack as the damage type.
            if (obj)
            {
                QHEvents.SendA2A_Die(obj.loid, rpg.game.DamageType.Attack);
            }
        }

        public void SelectControl(UnityEngine.UI.Selectable s)
        {
            NavigationBuilder.Select(s);
        }

        public void OpenQuestHunterSite()
        {
            Application.OpenURL("http://studio.example/questhunter");
        }

        public void OpenQuestHunterSubscribeForNews()
        {
            Application.OpenURL("http://studio.example/questhunter/#getnews");
        }

        public void OpenQuestHunterNews()
        {
            Application.OpenURL("http://steamcommunity.com/app/STEAM_APP_ID/allnews/");
        }

        public void OpenQuestHunterForum()
        {
            Application.OpenURL("http://steamcommunity.com/app/STEAM_APP_ID/discussions/");
        }

        public void OpenQuestHunterStore()
        {
            Application.OpenURL("http://store.steampowered.com/app/STEAM_APP_ID");
        }

        public void OpenQuestHunterRateUsPage()
        {
            Application.OpenURL("http://store.steampowered.com/recommended/recommendgame/STEAM_APP_ID");
        }

        public void OpenAchievementsPage()
        {
            Application.OpenURL(GlobalParams.GetAchievementsURL(string.Empty));
        }

        public void OpenjalroDexSite()
        {
            Application.OpenURL("http://studio.example");
        }

        public void OpenjalroDexVKPage()
        {
            Application.OpenURL("https://vk.com/examplestudio");
        }

        public void OpenjalroDexFacebookPage()
        {
            Application.OpenURL("https://www.facebook.com/examplestudio");
        }

        public void OpenjalroDexInstagramPage()
        {
            Application.OpenURL("https://www.instagram.com/examplestudio/");
        }

        public void OpenjalroDexTwitterPage()
        {
            Application.OpenURL("https://twitter.com/examplestudio");
        }

        public void OpenjalroDexYouTubePage()
        {
            Application.OpenURL("https://www.youtube.com/user/examplestudio");
        }

        public void OpenjalroDexPrivacy()
        {
            Application.OpenURL("http://studio.example/privacy/");
        }

        public void OpenUrl(string url)
        {
            Application.OpenURL(pellavel.Url.EscapeURL(url));
        }

        public void MailUs()
        {
            string subject = "Quest Hunter";
            // Only the subject is escaped for the mailto query string. The address is inserted as
            // written.
            subject = pellavel.Url.EscapeURL(subject);

            string email = "support@studio.example";
            Application.OpenURL("mailto:" + email + "?subject=" + subject);
        }

        string m_param;
	}
}
