namespace pellavel.behaviordesigner.unity
{
    /// <summary>
    /// The values index Common's behaviour type table.
    /// </summary>
    public enum BehaviourType
    {
        None = 0,
        NavMeshAgent = 1,
        Renderer = 2,
        NavMeshObstacle = 3,
        Collider = 4,
    }
}
