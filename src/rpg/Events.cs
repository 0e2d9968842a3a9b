namespace rpg
{
    /// <summary>
    /// Prefab handlers always run before instance handlers.
    /// </summary>
    [System.Serializable]
    public class Events
    {
        public UnityEngine.Events.UnityEvent _Prefab;
        public UnityEngine.Events.UnityEvent _Instance;

        public void Invoke()
        {
            _Prefab.Invoke();
            _Instance.Invoke();
        }
    }
}
