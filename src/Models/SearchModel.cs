/*
 * Carries the one movie name that the search form posts.
 */
namespace MoviesWebApp.Models {
  public class SearchModel {
    public string MovieName { get; set; }
  }
}
