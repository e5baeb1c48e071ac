// Stand-in for the movies WCF REST service (MoviesWS.svc) that the web app calls:
// answers its GET calls in JSON from the catalog in catalog.txt; the list lives in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MoviesWebApp.Models;
using Newtonsoft.Json;

namespace MoviesWS {
  class Program {
    static string[] catalog;
    static List<Movie> toSee = new List<Movie>(), seen = new List<Movie>();
    static int nextId = 1;

    static void Main() {
      catalog = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.txt"));
      HttpListener listener = new HttpListener();
      listener.Prefixes.Add("http://127.0.0.1:8091/MoviesWS.svc/");
      listener.Start();
      Console.WriteLine("Movies service stand-in on http://127.0.0.1:8091/MoviesWS.svc");
      while (true) {
        HttpListenerContext ctx = listener.GetContext();
        try {
          byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Answer(ctx.Request)));
          ctx.Response.ContentType = "application/json";
          ctx.Response.OutputStream.Write(body, 0, body.Length);
        } catch (Exception) {
          ctx.Response.StatusCode = 400;
        }
        ctx.Response.Close();
      }
    }

    //A movie on the list, to see or seen, by its id
    static Movie Find(string id) {
      return toSee.Concat(seen).FirstOrDefault(m => m.MovieID.ToString() == id);
    }

    static object Answer(HttpListenerRequest request) {
      //Path parts after MoviesWS.svc, unescaped
      string[] p = request.RawUrl.Split('?')[0].Split('/').Skip(2).Select(Uri.UnescapeDataString).ToArray();
      string arg = p.Length > 1 ? p[p.Length - 1] : "";
      string title = catalog.FirstOrDefault(t => t.Equals(arg, StringComparison.OrdinalIgnoreCase));
      Movie movie = Find(arg);
      switch (p[0]) {
        case "Movies":
          return arg == "Seen" ? seen : toSee;
        case "Movie":
          if (p.Length > 2 && p[1] == "Details") return movie ?? new object();
          return title == null ? new object() : new Movie { Title = title };
        case "AddMovie":
          if (title == null) return false;
          toSee.Add(new Movie { MovieID = nextId++, Title = title });
          return true;
        case "DeleteMovie":
          return toSee.Remove(movie) | seen.Remove(movie);
        case "RateMovie":
          movie = Find(request.QueryString["id"]);
          if (movie == null) return false;
          movie.MyRate = int.Parse(request.QueryString["r"]);
          if (toSee.Remove(movie)) seen.Add(movie);
          return true;
      }
      throw new ArgumentException("Unknown call");
    }
  }
}
