/// <summary>
/// Callback receiving the input entity for a show-projections notification.
/// </summary>
public interface IAnyShowProjectionsListener {
    void OnAnyShowProjections(InputEntity entity);
}
