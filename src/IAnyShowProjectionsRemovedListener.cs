/// <summary>
/// Callback receiving the input entity for a show-projections removal notification.
/// </summary>
public interface IAnyShowProjectionsRemovedListener {
    void OnAnyShowProjectionsRemoved(InputEntity entity);
}
