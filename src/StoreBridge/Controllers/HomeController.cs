/*
 * Serves the site's home, about and contact pages; about and contact each pass a short message to
 * their views through ViewBag.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace StoreBridge.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult About()
        {
            ViewBag.Message = "Shop Bridge contains a list of items to sell.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Contact Us on support@contact.example";

            return View();
        }
    }
}
