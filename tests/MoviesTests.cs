/*
 * Drives the running web app over HTTP once the Stack fixture has it up, posting url-encoded forms
 * and checking the returned HTML for titles, links and feedback messages. Add creates a movie
 * through the add form and reads back its id, which the details, delete and rate tests then send.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

//Each job through HTTP on the running app, with its own cookies (TempData lives in the session)
public class MoviesTests : IClassFixture<Stack> {
  HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) {
    BaseAddress = new Uri("http://127.0.0.1:8080/"), Timeout = TimeSpan.FromMinutes(3)
  };

  /// <summary>
  /// GetStringAsync throws on a non-success status, while Post returns the body of whatever final
  /// response arrives, since HttpClientHandler follows redirects by default.
  /// </summary>
  string Get(string path) => client.GetStringAsync(path).Result;

  string Post(string path, string form) =>
    client.PostAsync(path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result
      .Content.ReadAsStringAsync().Result;

  //Adds a catalog title and returns its MovieID as Index links it
  string Add(string title) {
    string page = Post("Home/AddMovie", "movieName=" + Uri.EscapeDataString(title));
    // Takes the last match, so a title listed more than once yields the id of its last listing.
    return Regex.Matches(page, "<li>" + title + @": <a href=""/Home/MovieDetails\?movieId=(\d+)""").Last().Groups[1].Value;
  }

  [Fact]
  public void SearchOffersTheAddOrSaysNoResults() {
    string page = Post("Home/Search", "MovieName=the+godfather");
    Assert.Contains("<h2>The Godfather</h2>", page);
    Assert.Contains(@"action=""/Home/AddMovie""", page);
    // The prefilled add form must carry the catalog's capitalization, not the lowercase text
    // searched for.
    Assert.Contains(@"name=""movieName"" value=""The Godfather""", page);
    Assert.Contains("No results!", Post("Home/Search", "MovieName=Nothing+Like+It"));
  }

  [Fact]
  public void AddMovieListsItWithFeedback() {
    string page = Post("Home/AddMovie", "movieName=casablanca");
    Assert.Contains("<li>Casablanca:", page);
    Assert.Contains("Movie successfully added to list of movies to see.", page);
    Assert.Contains("Sorry... The movie was not added", Post("Home/AddMovie", "movieName=Nothing+Like+It"));
  }

  [Fact]
  public void DetailsShowTheAddedMovie() {
    string id = Add("Inception");
    Assert.Contains("<h2>Inception</h2>", Get("Home/MovieDetails?movieId=" + id));
  }

  [Fact]
  public void DeleteConfirmsThenRemovesFromIndex() {
    string id = Add("Pulp Fiction");
    Assert.Contains("Delete Pulp Fiction?", Get("Home/DeleteMovie?movieID=" + id));
    string page = Post("Home/DeleteMovie", "MovieID=" + id);
    Assert.Contains("Movie successfully deleted.", page);
    Assert.DoesNotContain("Pulp Fiction", page);
    // A second delete of the same id must fail because the first one already removed it.
    Assert.Contains("Sorry... The movie was not successfully deleted.", Post("Home/DeleteMovie", "MovieID=" + id));
  }

  [Fact]
  public void RateMovesItToMoviesSeen() {
    string id = Add("The Matrix");
    // A blank MyRate comes first and must be answered with the required-field message instead of a
    // rating.
    Assert.Contains("The MyRate field is required.", Post("Home/RateMovie", $"MovieID={id}&Title=The+Matrix&MyRate="));
    string page = Post("Home/RateMovie", $"MovieID={id}&Title=The+Matrix&MyRate=5");
    Assert.Contains("Movie successfully rated.", page);
    Assert.Contains("<li>The Matrix, rated 5:", page);
    // The rated movie shows in the response page's rated list but must be gone from the home page.
    Assert.DoesNotContain("The Matrix", Get("/"));
  }
}
