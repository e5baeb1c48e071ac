using System.Net;
using System.Text;
using Xunit;

//Each job through HTTP on the running app, with its own cookies (TempData lives in the session)
public class MoviesTests : IClassFixture<Stack> {
  HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) {
    BaseAddress = new Uri("http://127.0.0.1:8080/"), Timeout = TimeSpan.FromMinutes(3)
  };

  string Get(string path) => client.GetStringAsync(path).Result;

  string Post(string path, string form) =>
    client.PostAsync(path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result
      .Content.ReadAsStringAsync().Result;

  [Fact]
  public void AddMovieListsItWithFeedback() {
    string page = Post("Home/AddMovie", "movieName=casablanca");
    Assert.Contains("<li>Casablanca:", page);
    Assert.Contains("Movie successfully added to list of movies to see.", page);
  }
}
