/*
 * Acts as an MVC front end that forwards every item action to a remote web API, whose base address
 * comes from app settings, instead of touching a database. Each action builds its own HttpClient,
 * blocks on the task's Result, then renders a view, redirects to Index or returns an error result.
 * Create and Edit come in GET/POST pairs: the GET renders the form, with Edit prefilling it by
 * fetching the item, and the POST validates and sends JSON. The certificate callback is global
 * process state, set before most requests.
 */
using StoreBridge.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;

namespace StoreBridge.Controllers
{
    public class ItemController : Controller
    {
        /// <summary>
        /// Read once when the class is first used; each request URL is this value plus a route by
        /// plain concatenation, so a setting of "base/" gives "base/Item" for the list call.
        /// </summary>
        private static readonly string ItemsApi = System.Web.Configuration.WebConfigurationManager.AppSettings["ItemsApi"];

        /// <summary>
        /// NonAction keeps this public method from being routed; it sets the process-wide callback
        /// so HTTPS calls accept a server certificate only when there are no policy errors,
        /// affecting every outgoing request in the application.
        /// </summary>
        [NonAction]
        public void SetCertificateValidation()
        {
          System.Net.ServicePointManager.ServerCertificateValidationCallback =
                              new System.Net.Security.RemoteCertificateValidationCallback(
                              (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);
        }
              
        //Get all items using HTTP GET
        public ActionResult Index()
        {
            IEnumerable<ItemModel> items;
            // A fresh client per action; the using block disposes it even on the early returns
            // below.
            using (var httpClient = new HttpClient())
            {
                SetCertificateValidation();
                // Reading Result blocks the request thread until the API answers, so the action
                // runs synchronously.
                var responseTask = httpClient.GetAsync(ItemsApi + "Item");
                if (responseTask.Result.IsSuccessStatusCode)
                {
                    // Deserializes the response body into a list of items using the default media
                    // formatters.
                    var readitem = responseTask.Result.Content.ReadAsAsync<IList<ItemModel>>();
                    items = readitem.Result;
                }
                else //web api sent error response 
                {
                    // On failure the view still gets an empty list rather than null, and the
                    // message shows in the validation summary.
                    items = Enumerable.Empty<ItemModel>();
                    ModelState.AddModelError(string.Empty, "Something went wrong");
                }
            }
            return View(items);

        }

        //Get selected item using HTTP GET method 
        public ActionResult Details(int? id)
        {
            // A missing or unparsable id gives 400 before any API call.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            ItemModel item = new ItemModel();

            using (var httpClient = new HttpClient())
            {
                SetCertificateValidation();
                // For id 7 the request goes to the base address plus GetItembyId?id=7.
                var responseTask = httpClient.GetAsync(ItemsApi + "GetItembyId?id=" + id);

                if (responseTask.Result.IsSuccessStatusCode)
                {
                    var readitem = responseTask.Result.Content.ReadAsAsync<ItemModel>();
                    item = readitem.Result;
                }
                else //web api sent error response 
                {
                    // Any unsuccessful status, not only 404, is reported to the browser as not
                    // found.
                    return HttpNotFound();


                }
            }
            return View(item);
        }

        //HTTP GET operation
        public ActionResult Create()
        {

            return View();


        }
        //HTTP POST operation 
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "Id,Name,Description,Price")] ItemModel itemModel)
        {
            // Bind limits binding to these four fields; if validation fails the form is
            // redisplayed with the submitted values and no API call is made.
            if (ModelState.IsValid)
            {
                using (var httpClient = new HttpClient())
                {
                    SetCertificateValidation();
                    var responseTask = httpClient.PostAsJsonAsync(ItemsApi + "CreateNewItem", itemModel);

                    if (responseTask.Result.IsSuccessStatusCode)
                    {
                        var readitem = responseTask.Result.Content.ReadAsAsync<ItemModel>();
                        // The created item in the response is read and waited on but discarded;
                        // the redirect shows the refreshed list instead.
                        readitem.Wait();
                    }
                    else //web api sent error response 
                    {
                        return HttpNotFound();
                    }


                }

                return RedirectToAction("Index");
            }

            return View(itemModel);
        }

        //HTTP GET operation
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            ItemModel item = new ItemModel();

            using (var httpClient = new HttpClient())
            {
                SetCertificateValidation();
                // Same lookup as Details, so the edit form opens prefilled with the stored item.
                var responseTask = httpClient.GetAsync(ItemsApi + "GetItembyId?id=" + id);

                if (responseTask.Result.IsSuccessStatusCode)
                {
                    var readitem = responseTask.Result.Content.ReadAsAsync<ItemModel>();
                    item = readitem.Result;
                }
                else //web api sent error response 
                {
                    return HttpNotFound();


                }
            }
            return View(item);
        }
       [HttpPost]
       [ValidateAntiForgeryToken]
       public ActionResult Edit([Bind(Include = "Id,Name,Description,Price")] ItemModel itemModel)
       {
            if (ModelState.IsValid)
            {
                using (var httpClient = new HttpClient())
                {
                    // Updates go by PUT, carrying the id both in the query string and in the JSON
                    // body.
                    var responseTask = httpClient.PutAsJsonAsync(ItemsApi + "UpdateItem?id=" + itemModel.Id, itemModel);

                    if (responseTask.Result.IsSuccessStatusCode)
                    {
                        var readitem = responseTask.Result.Content.ReadAsAsync<ItemModel>();
                        readitem.Wait();
                    }
                    else //web api sent error response 
                    {
                        // Unlike Create, a failed update keeps the user on the form with a summary
                        // error instead of returning not found.
                        ModelState.AddModelError(string.Empty, "Something went wrong");
                        return View(itemModel);
                    }
                }

                 return RedirectToAction("Index");
            }
           return View(itemModel);

        }

        // Delete item using HTTP DELETE on the web api
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int? id)
        {
            // Only a form post carrying a valid antiforgery token reaches this, so a plain GET
            // link cannot delete an item.
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            using (var httpClient = new HttpClient())
            {
                SetCertificateValidation();
                var responseTask = httpClient.DeleteAsync(ItemsApi + "DeleteItem?id=" + id);

                if (responseTask.Result.IsSuccessStatusCode)
                {
                    Console.WriteLine("Delete Successful");
                }
                else //web api sent error response 
                {
                    return HttpNotFound();
                }


            }
            // After a successful delete the browser is sent back to the refreshed list.
            return RedirectToAction("Index");

        }
    }

    
}
