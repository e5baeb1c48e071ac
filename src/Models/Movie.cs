/*
 * Holds one list entry: its numeric id, title and personal rating.
 */
namespace MoviesWebApp.Models {
  public class Movie {
    public int MovieID { get; set; }
    public string Title { get; set; }
    public int MyRate { get; set; }
  }
}
