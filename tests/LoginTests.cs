using Xunit;

public class LoginTests
{
    [Fact]
    public void SignInLoadsTheMenuWithTheSeedPlayer()
    {
        Play.SignIn();

        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("doge@example.com", Play.Text("UsernameText"));
        Assert.Equal("25", Play.Text("CurrentEnergyText"));
        Assert.Equal("Open the gift chest", Play.Text("Quest1"));
    }
}
