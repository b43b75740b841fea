/// <summary>
/// A setting behind a settings control (bar, carousel, switch): the control shows the initial
/// value and reports each change back.
/// </summary>
public interface SettingsComponent<T>
{
    T GetInitialValue();

    void OnChange(T value);
}
