/*
 * Walks up from the test output folder to the one holding start.sh, runs it there with bash, and
 * polls the app's root until it answers with success.
 */
using System.Diagnostics;

//Starts the app with the README's start command and ends it after the tests
public class Stack : IDisposable {
  Process start;

  public Stack() {
    string dir = AppContext.BaseDirectory;
    while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir);
    start = Process.Start(new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = dir });
    using HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };
    // Up to 150 tries, two seconds apart; refused connections are swallowed so the loop retries.
    for (int i = 0; i < 150; i++, Thread.Sleep(2000)) {
      try {
        if (client.GetAsync("http://127.0.0.1:8080/").Result.IsSuccessStatusCode) return;
      } catch (Exception) { }
    }
    Dispose();
    throw new Exception("The app did not start");
  }

  /// <summary>
  /// Kill(true) ends the whole process tree, so whatever start.sh launched stops too.
  /// </summary>
  public void Dispose() { start.Kill(true); }
}
