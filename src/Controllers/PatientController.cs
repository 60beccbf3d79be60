/*
 * Handles the patient Index request by returning its default view with no model.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace Web_Project.Controllers
{
    public class PatientController : Controller
    {
        // GET: Patient
        public ActionResult Index()
        {
            return View();
        }
    }
}
