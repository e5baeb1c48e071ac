/*
 * Acts as the web front end for a remote movies REST service. Each service-backed action builds a
 * URL from the MoviesServiceUrl app setting plus a path, sends it with HttpWebRequest (a GET,
 * since no method is set), and reads the whole body as text. It then turns the JSON into a Movie,
 * a list of movies or a bool with Json.NET and renders a view. In those actions any exception
 * leads to the shared "Mensagem" view, with a title and text placed in ViewBag. After a successful
 * add, delete or rate, a message goes into TempData and the action redirects, so the message is
 * still there on the next request.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Mvc;
using MoviesWebApp.Models;
using Newtonsoft.Json;

namespace MoviesWebApp.Controllers {
  public class HomeController : Controller {
    //Returns the list of movies registered in the service
    public ActionResult Index() {
      // The try covers reading the setting, sending the request and parsing the JSON. A missing
      // setting, a network failure, an error status or a bad body therefore all end in the same
      // "service unavailable" message.
      try {
        //Access the movies WCF REST service
        string serviceUrl = ConfigurationManager.AppSettings["MoviesServiceUrl"]; //Web service URL
        StringBuilder urlGetReq = new StringBuilder();
        // The setting should have no trailing slash, because the path below starts with one: a
        // base of B gives the URL B/Movies. If the setting is missing, Append(null) adds nothing
        // and the URL is only the path.
        urlGetReq.Append(serviceUrl);
        urlGetReq.Append("/Movies");
        // The "as" cast gives null for a scheme that is not HTTP or HTTPS, for example a file:
        // URL. The GetResponse call on the next line then throws, and the catch handles it.
        HttpWebRequest req = WebRequest.Create(urlGetReq.ToString()) as HttpWebRequest; //HTTP Web Request to the service
        // GetResponse blocks until the reply arrives and throws WebException for an error status
        // code, so only successful bodies reach the JSON parsing. The using block disposes the
        // response and frees the connection.
        using (HttpWebResponse httpRes = req.GetResponse() as HttpWebResponse) {
          string httpResponse;
          // StreamReader(Stream) reads as UTF-8 unless the body starts with a byte order mark. It
          // does not use the charset header of the response.
          using (StreamReader streamReader = new StreamReader(httpRes.GetResponseStream())) {
            httpResponse = streamReader.ReadToEnd();
          }
          //Deserialize movies to display
          List<Movie> movies = JsonConvert.DeserializeObject<List<Movie>>(httpResponse);

          // A JSON body of null deserializes to a null list, which the view then receives as its
          // model.
          return View(movies);
        }
      } catch (Exception) {
        // Every catch in this controller sets the same two ViewBag keys, which the Mensagem view
        // shows as a title and a message.
        ViewBag.MensagemTitle = "Error in the service connection!";
        ViewBag.Mensagem = "The WCF REST service that supports this web application is unavailable. Please try again later.";
        return View("Mensagem");
      }
    }

    /// <summary>
    /// Works the same way as Index but asks for /Movies/Seen. The rating post redirects here when
    /// it succeeds.
    /// </summary>
    public ActionResult MoviesSeen() {
      try {
        //Access the movies WCF REST service
        string serviceUrl = ConfigurationManager.AppSettings["MoviesServiceUrl"]; //Service URL
        StringBuilder urlGetReq = new StringBuilder();
        urlGetReq.Append(serviceUrl);
        urlGetReq.Append("/Movies/Seen");
        HttpWebRequest req = WebRequest.Create(urlGetReq.ToString()) as HttpWebRequest; //HTTP Web Request to the service
        using (HttpWebResponse httpRes = req.GetResponse() as HttpWebResponse) {
          string httpResponse;
          using (StreamReader streamReader = new StreamReader(httpRes.GetResponseStream())) {
            httpResponse = streamReader.ReadToEnd();
          }
          //Deserialize movies to display
          List<Movie> movies = JsonConvert.DeserializeObject<List<Movie>>(httpResponse);

          return View(movies);
        }
      } catch (Exception) {
        ViewBag.MensagemTitle = "Error in the service connection!";
        ViewBag.Mensagem = "The WCF REST service that supports this web application is unavailable. Please try again later.";
        return View("Mensagem");
      }
    }

    /// <summary>
    /// Shows the empty search form. The [HttpPost] overload below receives the submitted form, and
    /// the attribute is what tells the two apart.
    /// </summary>
    public ActionResult Search() { return View(); }

    [HttpPost]
    public ActionResult Search(SearchModel model) {
      try {
        //Access the movies WCF REST service
        string serviceUrl = ConfigurationManager.AppSettings["MoviesServiceUrl"]; //Service URL
        StringBuilder urlGetReq = new StringBuilder();
        urlGetReq.Append(serviceUrl);
        urlGetReq.Append("/Movie/");
        // The name is escaped so that it stays one path segment. For example, "Star Wars" becomes
        // Star%20Wars and "a/b" becomes a%2Fb.
        urlGetReq.Append(EncodeUrlPart(model.MovieName));
        HttpWebRequest req = WebRequest.Create(urlGetReq.ToString()) as HttpWebRequest; //HTTP Web Request to the service
        using (HttpWebResponse httpRes = req.GetResponse() as HttpWebResponse) {
          string httpResponse;
          using (StreamReader streamReader = new StreamReader(httpRes.GetResponseStream())) {
            httpResponse = streamReader.ReadToEnd();
          }
          //Deserialize the returned information about the movies
          Movie movie = JsonConvert.DeserializeObject<Movie>(httpResponse);
          // The service answers with an object even when nothing matches, so a null Title is read
          // as "no result" and not as an error.
          if (movie.Title != null) return View("Movie", movie);
          ViewBag.MensagemTitle = "No results!";
          ViewBag.Mensagem = "There is no information about this movie.";
          return View("Mensagem");
        }
      } catch (Exception) {
        ViewBag.MensagemTitle = "Error in the service connection!";
        ViewBag.Mensagem = "The WCF REST service that supports this web application is unavailable. Please try again later.";
        return View("Mensagem");
      }
    }

    /// <summary>
    /// Loads one movie through /Movie/Details/{id}. The GET forms for DeleteMovie and RateMovie
    /// call the same endpoint to get the movie they show.
    /// </summary>
    public ActionResult MovieDetails(string movieId) {
      try {
        //Access the movies WCF REST service
        string serviceUrl = ConfigurationManager.AppSettings["MoviesServiceUrl"]; //Service URL
        StringBuilder urlGetReq = new StringBuilder();
        urlGetReq.Append(serviceUrl);
        urlGetReq.Append("/Movie/Details/");
        urlGetReq.Append(EncodeUrlPart(movieId));
        HttpWebRequest req = WebRequest.Create(urlGetReq.ToString()) as HttpWebRequest; //HTTP Web Request to the service
        using (HttpWebResponse httpRes = req.GetResponse() as HttpWebResponse) {
          string httpResponse;
          using (StreamReader streamReader = new StreamReader(httpRes.GetResponseStream())) {
            httpResponse = streamReader.ReadToEnd();
          }
          //Deserialize the returned information about the movie
          Movie movie = JsonConvert.DeserializeObject<Movie>(httpResponse);
          return View(movie);
        }
      } catch (Exception) {
        ViewBag.MensagemTitle = "Error in the service connection!";
        ViewBag.Mensagem = "The WCF REST service that supports this web application is unavailable. Please try again later.";
        return View("Mensagem");
      }
    }

    /// <summary>
    /// Runs only on POST. The service replies to /AddMovie/{name} with a JSON boolean that says
    /// whether the movie was added.
    /// </summary>
    [HttpPost]
    public ActionResult AddMovie(string movieName) {
      try {
        //Access the movies WCF REST service
        string serviceUrl = ConfigurationManager.AppSettings["MoviesServiceUrl"]; //Service URL
        StringBuilder urlGetReq = new StringBuilder();
        urlGetReq.Append(serviceUrl);
        urlGetReq.Append("/AddMovie/");
        urlGetReq.Append(EncodeUrlPart(movieName));
        HttpWebRequest req = WebRequest.Create(urlGetReq.ToString()) as HttpWebRequest; //HTTP Web Request to the service
        using (HttpWebResponse httpRes = req.GetResponse() as HttpWebResponse) {
          string httpResponse;
          using (StreamReader streamReader = new StreamReader(httpRes.GetResponseStream())) {
            httpResponse = streamReader.ReadToEnd();
          }
          //Deserialize the returned information
          bool res = JsonConvert.DeserializeObject<bool>(httpResponse);

          if (res) {
            // The message goes into TempData because ViewBag would be lost across the redirect.
            // The next request can read it under the key "feedback".
            TempData["feedback"] = "Movie successfully added to list of movies to see.";
            return RedirectToAction("Index");
          }
          ViewBag.MensagemTitle = "Error!";
          ViewBag.Mensagem = "Sorry... The movie was not added to the 'Movies to see' list.";
          return View("Mensagem");
        }
      } catch (Exception) {
        ViewBag.MensagemTitle = "Error in the service connection!";
        ViewBag.Mensagem = "The WCF REST service that supports this web application is unavailable. Please try again later.";
        return View("Mensagem");
      }
    }

    /// <summary>
    /// Shows the movie the user is about to delete, using the same details endpoint as
    /// MovieDetails. The actual delete happens only in the POST overload.
    /// </summary>
    public ActionResult DeleteMovie(string movieID) {
      try {
        //Access the movies WCF REST service
        string serviceUrl = ConfigurationManager.AppSettings["MoviesServiceUrl"]; //Service URL
        StringBuilder urlGetReq = new StringBuilder();
        urlGetReq.Append(serviceUrl);
        urlGetReq.Append("/Movie/Details/");
        urlGetReq.Append(EncodeUrlPart(movieID));
        HttpWebRequest req = WebRequest.Create(urlGetReq.ToString()) as HttpWebRequest; //HTTP Web Request to the service
        using (HttpWebResponse httpRes = req.GetResponse() as HttpWebResponse) {
          string httpResponse;
          using (StreamReader streamReader = new StreamReader(httpRes.GetResponseStream())) {
            httpResponse = streamReader.ReadToEnd();
          }
          //Deserialize the returned information
          Movie movie = JsonConvert.DeserializeObject<Movie>(httpResponse);
          return View(movie);
        }
      } catch (Exception) {
        ViewBag.MensagemTitle = "Error in the service connection!";
        ViewBag.Mensagem = "The WCF REST service that supports this web application is unavailable. Please try again later.";
        return View("Mensagem");
      }
    }

    /// <summary>
    /// Of the posted Movie, only MovieID is used to build the delete URL.
    /// </summary>
    [HttpPost]
    public ActionResult DeleteMovie(Movie model) {
      try {
        //Access the movies WCF REST service
        string serviceUrl = ConfigurationManager.AppSettings["MoviesServiceUrl"]; //Service URL
        StringBuilder urlGetReq = new StringBuilder();
        //Build the URL to request the service
        urlGetReq.Append(serviceUrl);
        urlGetReq.Append("/DeleteMovie/");
        urlGetReq.Append(EncodeUrlPart(model.MovieID));
        HttpWebRequest req = WebRequest.Create(urlGetReq.ToString()) as HttpWebRequest; //HTTP Web Request to the service
        using (HttpWebResponse httpRes = req.GetResponse() as HttpWebResponse) {
          string httpResponse;
          using (StreamReader streamReader = new StreamReader(httpRes.GetResponseStream())) {
            httpResponse = streamReader.ReadToEnd();
          }
          //Deserialize the returned information
          bool res = JsonConvert.DeserializeObject<bool>(httpResponse);

          //Check if the movie was successfully deleted
          if (res) {
            TempData["feedback"] = "Movie successfully deleted.";
            // After a deletion the user returns to Index, where the feedback message set above is
            // available.
            return RedirectToAction("Index");
          }
          ViewBag.MensagemTitle = "Error!";
          ViewBag.Mensagem = "Sorry... The movie was not successfully deleted.";
          return View("Mensagem");
        }
      } catch (Exception) {
        ViewBag.MensagemTitle = "Error in the service connection!";
        ViewBag.Mensagem = "The WCF REST service that supports this web application is unavailable. Please try again later.";
        return View("Mensagem");
      }
    }

    public ActionResult RateMovie(string movieId) {
      try {
        //Access the movies WCF REST service
        string serviceUrl = ConfigurationManager.AppSettings["MoviesServiceUrl"]; //Service URL
        StringBuilder urlGetReq = new StringBuilder();
        urlGetReq.Append(serviceUrl);
        urlGetReq.Append("/Movie/Details/");
        urlGetReq.Append(EncodeUrlPart(movieId));
        HttpWebRequest req = WebRequest.Create(urlGetReq.ToString()) as HttpWebRequest; //HTTP Web Request to the service
        using (HttpWebResponse httpRes = req.GetResponse() as HttpWebResponse) {
          string httpResponse;
          using (StreamReader streamReader = new StreamReader(httpRes.GetResponseStream())) {
            httpResponse = streamReader.ReadToEnd();
          }
          //Deserialize the returned information
          Movie movie = JsonConvert.DeserializeObject<Movie>(httpResponse);
          return View(movie);
        }
      } catch (Exception) {
        ViewBag.MensagemTitle = "Error in the service connection!";
        ViewBag.Mensagem = "The WCF REST service that supports this web application is unavailable. Please try again later.";
        return View("Mensagem");
      }
    }

    [HttpPost]
    public ActionResult RateMovie(Movie m) {
      // Validation runs before any request is sent. If it fails, the form is shown again with the
      // posted model and its validation messages, and the service is not called.
      if (ModelState.IsValid) {
        try {
          //Access the movies WCF REST service
          string serviceUrl = ConfigurationManager.AppSettings["MoviesServiceUrl"]; //Service URL
          StringBuilder urlGetReq = new StringBuilder();
          urlGetReq.Append(serviceUrl);
          // The id and the rating go in the query string, each escaped on its own so that an '&'
          // or '=' in a value cannot split the parameters. For example, MovieID 7 and MyRate 4
          // give /RateMovie/?id=7&r=4.
          urlGetReq.Append("/RateMovie/?id=");
          urlGetReq.Append(EncodeUrlPart(m.MovieID));
          urlGetReq.Append("&r=");
          // Convert.ToString formats numbers with the current culture, so the text sent for a
          // rating depends on the server's culture settings.
          urlGetReq.Append(EncodeUrlPart(m.MyRate));
          HttpWebRequest req = WebRequest.Create(urlGetReq.ToString()) as HttpWebRequest; //HTTP Web Request to the service
          using (HttpWebResponse httpRes = req.GetResponse() as HttpWebResponse) {
            string httpResponse;
            using (StreamReader streamReader = new StreamReader(httpRes.GetResponseStream())) {
              httpResponse = streamReader.ReadToEnd();
            }
            //Deserialize the returned information
            bool res = JsonConvert.DeserializeObject<bool>(httpResponse);

            //Check if the movie was successfully rated
            if (res) {
              TempData["feedback"] = "Movie successfully rated.";
              // A rating returns the user to the list of seen movies, not to Index.
              return RedirectToAction("MoviesSeen");
            }
            ViewBag.MensagemTitle = "Error!";
            ViewBag.Mensagem = "Sorry... The movie was not successfully rated.";
            return View("Mensagem");
          }
        } catch (Exception) {
          ViewBag.MensagemTitle = "Error in the service connection!";
          ViewBag.Mensagem = "The WCF REST service that supports this web application is unavailable. Please try again later.";
          return View("Mensagem");
        }
      } else
        return View(m);
    }

    /// <summary>
    /// Turns any value into text with Convert.ToString, where null gives an empty string. It then
    /// percent-escapes every character outside the unreserved set, so the value cannot add path
    /// segments or query separators to a URL.
    /// </summary>
    private static string EncodeUrlPart(object value) {
      return Uri.EscapeDataString(Convert.ToString(value));
    }
  }
}
