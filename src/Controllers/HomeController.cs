/*
 * Serves a patient and lab-test web front end over an Entity Framework context, with pages and
 * JSON endpoints to register patients, attach priced tests to them, edit them, search them and
 * total their charges. Most actions first require a username in session and otherwise redirect to
 * the account login page. The session user id is then parsed and matched against each patient's
 * addedby, so a user sees and changes only their own patients. A typical path is AddNewPatient
 * POST, then AddNewPatientTests, whose page calls addTestForPatient and getPatientTests.
 * deletePatientTest and the EditNewPatient pair maintain the same rows afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Web_Project.Model;

namespace Web_Project.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// One context per controller instance, which ASP.NET MVC creates for each request, so
        /// tracked entities last only for that request.
        /// </summary>
        private Database1Entities5 db = new Database1Entities5();

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult SignUp()
        {
            return View();
        }

        public ActionResult Login()
        {
            return View();
        }

        public ActionResult Logout()
        {
            // Clearing both keys makes every session check in this controller treat the user as
            // logged out.
            Session["username"] = null;
            Session["user_id"] = null;
            return RedirectToAction("Login", "Account");
        }

        public ActionResult AddNewPatient()
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }

            return View();
        }


        [HttpPost]
        public ActionResult AddNewPatient(patient p)
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }
            if (ModelState.IsValid)
            {
                // Stored as text in year-month-day order with zero padding, so sorting the strings
                // also sorts the dates.
                p.date = DateTime.Now.ToString("yyyy-MM-dd");
                // addedby ties the patient to the logged-in user, and every ownership filter below
                // compares against it. Parse throws if the session id is missing or not numeric.
                p.addedby = Int32.Parse(Session["user_id"].ToString());

                // The phone must be exactly 11 characters and the age at most 150. An age of 150
                // passes; 151 re-shows the form with the entered values.
                if (p.patient_phone.Length != 11 || p.patient_age>150)
                {
                    return View(p);
                }

                db.patients.Add(p);
                db.SaveChanges();
                // After SaveChanges, EF has filled in the generated patient_Id, so the next page
                // receives the new key and name as query-string values.
                return RedirectToAction("addnewpatienttests", new { patient_id = p.patient_Id, patient_name=p.patient_name });
            }
            // When model binding fails, the phone is blanked before the form is shown again.
            p.patient_phone = "";

            return View(p);
        }

        public ActionResult AddNewPatientTests()
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }
            // Only catalog tests flagged "y" are offered for selection.
            List<test_table> ts = db.test_table.Where(s => s.isAvailable == "y").ToList();

            return View(ts);
        }

        /// <summary>
        /// Reads patient_id and testid from the request and refuses with false unless the patient
        /// belongs to the session user. It copies the catalog rate and name into the new row, so
        /// the row keeps those values as they were when added. It returns true when SaveChanges
        /// reports at least one written row.
        /// </summary>
        public JsonResult addTestForPatient()
        {
            if (Session["username"] == null)
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }
            int user_id = Int32.Parse(Session["user_id"].ToString());
            Table t = new Table();
            t.patient_id = Int32.Parse(Request["patient_id"]);
            t.test_id = Int32.Parse(Request["testid"]);
            if (!db.patients.Any(p => p.patient_Id == t.patient_id && p.addedby == user_id))
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }
            test_table test = db.test_table.Find(t.test_id);
            t.test_rate = test.test_rate;
            t.test_name = test.test_name;
            db.Tables.Add(t);
            if (db.SaveChanges() > 0)
            {
                return Json(true, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// The join with patients keeps only rows of a patient owned by the session user. A foreign
        /// or test-less patient yields an empty list, not false.
        /// </summary>
        public JsonResult getPatientTests()
        {
            if (Session["username"] == null)
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }
            int user_id = Int32.Parse(Session["user_id"].ToString());
            int id = Int32.Parse(Request["patient_id"]);
            var query = from p in db.patients
                        join t in db.Tables on p.patient_Id equals t.patient_id
                        where p.patient_Id == id && p.addedby == user_id
                        select new
                        {
                            test_id = t.test_id,
                            test_name = t.test_name,
                            test_rate = t.test_rate
                        };
            var queryRes = query.ToList();
            return Json(queryRes, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// StartsWith becomes a prefix match in the query, so testname "Bl" keeps rows whose name
        /// begins with "Bl". Ownership filtering is the same as in getPatientTests.
        /// </summary>
        public JsonResult getPatientSpecificTests()
        {
            if (Session["username"] == null)
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }
            int user_id = Int32.Parse(Session["user_id"].ToString());
            int id = Int32.Parse(Request["patient_id"]);
            string testname = Request["testname"];
            var query = from p in db.patients
                        join t in db.Tables on p.patient_Id equals t.patient_id
                        where p.patient_Id == id && p.addedby == user_id && t.test_name.StartsWith(testname)
                        select new
                        {
                            test_id = t.test_id,
                            test_name = t.test_name,
                            test_rate = t.test_rate
                        };
            var queryRes = query.ToList();
            return Json(queryRes, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Ownership is checked through the stored row's own patient_id. The patientid request
        /// value is used only to choose the page to return to.
        /// </summary>
        public ActionResult deletePatientTest()
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }
            int user_id = Int32.Parse(Session["user_id"].ToString());
            int id = Int32.Parse(Request["testid"]);
            int patient_id = Int32.Parse(Request["patientid"]);
            Table t = db.Tables.Find(id);
            if (!db.patients.Any(p => p.patient_Id == t.patient_id && p.addedby == user_id))
            {
                return RedirectToAction("SearchExistPatient", "home");
            }
            db.Tables.Remove(t);
            db.SaveChanges();
            return RedirectToAction("editnewpatient", new { patient_id = patient_id });
        }

        public ActionResult EditNewPatient()
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }
            // A missing or empty id goes back to the search page before Parse could throw on it.
            if (Request["patient_id"] == "" || Request["patient_id"] == null)
            {
                return RedirectToAction("SearchExistPatient", "home");
            }
            int patient_id = Int32.Parse(Request["patient_id"]);

            patient p = db.patients.Find(patient_id);
            // An unknown patient and another user's patient get the same redirect, so the two
            // cases look alike to the caller.
            if (p == null || p.addedby != Int32.Parse(Session["user_id"].ToString()))
            {
                return RedirectToAction("SearchExistPatient", "home");
            }
            List<Table> tests = db.Tables.Where(pat => pat.patient_id == patient_id).ToList();
            // The view model pairs the patient with its test rows for the edit page.
            patientsandtests model = new patientsandtests();
            model.p = p;
            model.t = tests;
            return View(model);
        }


        [HttpPost]
        public ActionResult EditNewPatient(patient p)
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }
            if (ModelState.IsValid)
            {
                // Each failed check redirects to the GET edit action, so the posted values are
                // dropped and the stored ones are shown again.
                if (p.patient_name.Equals("") || p.patient_phone.Equals("") || p.patient_age.ToString().Equals(""))
                {
                    return RedirectToAction("editnewpatient", new { patient_id = p.patient_Id });
                }
                if (p.patient_phone.Length != 11 || p.patient_age > 150)
                {
                    return RedirectToAction("editnewpatient", new { patient_id = p.patient_Id });
                }
                // The tracked stored entity is updated field by field, so addedby and the key keep
                // their stored values and only the editable fields and date change.
                patient stored = db.patients.Find(p.patient_Id);
                if (stored.addedby != Int32.Parse(Session["user_id"].ToString()))
                {
                    return RedirectToAction("SearchExistPatient", "home");
                }
                stored.date = DateTime.Now.ToString("yyyy-MM-dd");
                stored.patient_name = p.patient_name;
                stored.patient_phone = p.patient_phone;
                stored.patient_gender = p.patient_gender;
                stored.patient_age = p.patient_age;
                db.SaveChanges();
                return RedirectToAction("editnewpatient", new { patient_id = p.patient_Id });
            }
            p.patient_phone = "";

            return RedirectToAction("editnewpatient", new { patient_id = p.patient_Id });
        }

        

        public ActionResult UpdatePatientTests()
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }
            return View();
        }

        public ActionResult SearchExistPatient()
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }
            int user_id = Int32.Parse(Session["user_id"].ToString());
            // The search page starts with all of the session user's patients.
            List<patient> p = db.patients.Where(s => s.addedby == user_id).ToList();
            return View(p);
        }

        /// <summary>
        /// An empty name returns all of the user's patients. Any other name returns a prefix match,
        /// which is enumerated when the JSON result is serialized.
        /// </summary>
        public JsonResult getPatient()
        {
            String patient_name = Request["patient_name"];
            int user_id = Int32.Parse(Session["user_id"].ToString());
            if (patient_name.Equals(""))
            {
                List<patient> p = db.patients.Where(s => s.addedby == user_id).ToList();
                return Json(p, JsonRequestBehavior.AllowGet);
            }
            var matches = db.patients.Where(s => s.patient_name.StartsWith(patient_name) && s.addedby == user_id);
            return Json(matches, JsonRequestBehavior.AllowGet);
        }





        public ActionResult AllTestRates()
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }
            return View();
        }

        public ActionResult DashBoard()
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }


            // The first query lists each patient with at least one test row once, ordered by id.
            // The second sums test_rate per patient in the same id order. Zip pairs the two lists
            // by position. For example, patient 3 with rates 100 and 50 and patient 7 with 200
            // give (3, 150) and (7, 200). Patients without tests do not appear, and Zip stops at
            // the shorter list.
            var query = (from p in db.patients
                        join pt in db.Tables on p.patient_Id equals pt.patient_id
                        select new { p }).Distinct().OrderBy(x => x.p.patient_Id);

            var query2 = from p in db.patients
                         join pt in db.Tables on p.patient_Id equals pt.patient_id
                         group pt by new { pt.patient_id } into g
                         orderby g.Key.patient_id
                         select new { amount = g.Sum(t => t.test_rate) };


            var patients = query.ToList();
            var amounts = query2.ToList();
            List<dashboard> d = new List<dashboard>();
            var pairs = patients.Zip(amounts, (n, w) => new { row = n, total = w });
            foreach (var item in pairs)
            {
                // Only the displayed fields are copied into a fresh patient, so the view model
                // holds no tracked entity.
                dashboard t = new dashboard();
                t.p = new patient();
                t.p.patient_Id = item.row.p.patient_Id;
                t.p.patient_name = item.row.p.patient_name;
                t.p.patient_phone = item.row.p.patient_phone;
                t.p.patient_age = item.row.p.patient_age;
                t.p.patient_gender = item.row.p.patient_gender;
                // The summed rate is converted to int for the dashboard row.
                t.amount = (int)item.total.amount;
                d.Add(t);
            }
            return View(d);
        }

        /// <summary>
        /// Runs only with an existing session. It compares the form fields nam and pwd against
        /// fixed values: a match goes to DashBoard, and anything else goes back to the account
        /// login page.
        /// </summary>
        [HttpPost]
        public ActionResult authenticateUser()
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }
            string username = Request["nam"];
            string password = Request["pwd"];
            if (username.Equals("demo_user"))
            {
                if (password.Equals("PASSWORD_PLACEHOLDER"))
                {
                    return RedirectToAction("DashBoard", "Home");
                }
                return RedirectToAction("Login", "Account");
            }
            return RedirectToAction("Login", "Account");
        }

        public ActionResult TestRates()
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }
            // Lists the whole catalog, including tests not flagged available, unlike
            // AddNewPatientTests.
            var query = from t in db.test_table
                        select t;

            return View(query.ToList());
        }

        /// <summary>
        /// This action and the next three render their views with no session check and no model.
        /// </summary>
        public ActionResult AddPatient()
        {
            return View();
        }

        public ActionResult AddPatientTests()
        {
            return View();
        }

        public ActionResult SearchPatient()
        {
            return View();
        }

        public ActionResult EditPatient()
        {
            return View();
        }

        public ActionResult EditPatientTests()
        {
            if (Session["username"] == null)
            {
                return RedirectToAction("login", "account");
            }
            return View();
        }
    }
}
