/*
 * Returns the views for the site's plain pages, and the error page with a request id taken from
 * the current activity or, if there is none, the request's trace identifier, with the response
 * marked so that no cache stores it.
 */
using Microsoft.AspNetCore.Mvc;
using Servicely.Models;
using System.Diagnostics;

namespace Servicely.Controllers
{
    public class HomeController : Controller
    {
        public HomeController(ILogger<HomeController> logger)
        {
        }

        public IActionResult Index()
        {
            return View();
        }

        public IActionResult Contactus()
        {
            return View();
        }

        public IActionResult Upload()
        {
            return View();
        }

        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }
    }
}
