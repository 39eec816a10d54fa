/// <summary>
/// Login state, start and logout calls, and a parameter key.
/// </summary>
public interface ILogin
{
    bool IsLoggedIn { get; }
    void StartLogin();
    void Logout();

    string IsLoggedInParameterKey { get; }
}
