/*
 * Keeps a table of tests and their rates. The page actions, and the Add_Test, updateTest and
 * deleteTest endpoints, first check for a "username" in session, redirecting to login or returning
 * false when it is absent. Deleting is soft: isAvailable goes from "y" to "n", and the listings,
 * the name check and specificTest only see "y" rows. Add_Test revives a soft-deleted row with the
 * same name instead of inserting a second one, so a name keeps its id across delete and re-add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Web_Project.Model;

namespace Web_Project.Controllers
{
    public class AdminController : Controller
    {

        /// <summary>
        /// MVC builds a new controller for each request, so this context and the entities it tracks
        /// last for one request.
        /// </summary>
        Database1Entities5 db = new Database1Entities5();


        // display add new test page
        public ActionResult AddNewTest()
        {
            // A missing username means nobody is logged in, so the page is swapped for the login
            // page.
            if (Session["username"] == null)
                return RedirectToAction("login", "account");

            return View();
        }

        //check if given test name alrady exist..
       // because test name will allays b unique
        public JsonResult testAlreadyExist()
        {
            string testname = Request["testname"];

            // Soft-deleted tests are left out, so a deleted name reports false and may be entered
            // again; Add_Test then revives that row.
            var result = from t in db.test_table
                         where t.isAvailable == "y"
                         select t;

            foreach(var item in result)
            {
                // Equals compares in memory and is case-sensitive, so "CBC" and "cbc" count as
                // different names.
                if (item.test_name.Equals(testname)){
                   return Json(true, JsonRequestBehavior.AllowGet);
                }
            }

            return Json(false, JsonRequestBehavior.AllowGet);
        }



        //post after clicking save(to add a new entry)
        public JsonResult Add_Test()
        {
            if (Session["username"] == null)
                return Json(false, JsonRequestBehavior.AllowGet);

            string testname = Request["testname"];

            // Whether a soft-deleted row with this exact name exists decides between reviving it
            // and inserting a new one.
            var deleted = from t in db.test_table
                          where t.isAvailable == "n" && t.test_name == testname
                          select t;
            List<test_table> deleted_result = deleted.ToList();

            //means fresh entry
            if(deleted_result.Count == 0)
            {
                test_table t = new test_table();
                t.test_name = Request["testname"];
                t.test_rate = int.Parse(Request["testrate"]);


                List<test_table> tests = db.test_table.ToList();

                // The new id is one past the largest id of all rows, deleted ones included. For
                // example, ids 1, 4 and 7 give 8, and an empty table gives 1.
                int counter = 0;

                foreach (var item in tests)
                {
                    counter = Math.Max(counter, item.test_id);
                }
                t.test_id = ++counter;
                t.isAvailable = "y";


                db.test_table.Add(t);
            }

            //den tu isko updaet krdo.. means re_update it

            else
            {
                // Finding by key returns the tracked entity, so changing it updates the row in
                // place and keeps its old id.
                test_table t = db.test_table.Find(deleted_result[0].test_id);
                t.isAvailable = "y";
                t.test_name = Request["testname"];
                t.test_rate = int.Parse(Request["testrate"]);

            }

            bool ok = false;
                       
            // SaveChanges returns the number of rows written, and zero is reported as false.
            if (db.SaveChanges() > 0)
                ok = true;


            return Json(ok, JsonRequestBehavior.AllowGet);

        }


        //edit a test page
        public ActionResult EditExistTest()
        {
            if (Session["username"] == null)
                return RedirectToAction("login", "account");

            var result = from s in db.test_table
                         where s.isAvailable == "y" 
                         select s;
            List<test_table> res = result.ToList();
            return View(res);
        }


        //post after clicking update(to uplate an entry)
        public JsonResult Edit_Test()
        {
            string testname = Request["testname"];
            // An empty search term returns every available test instead of filtering.
            if (testname.Equals(""))
            {
                var result = from s in db.test_table
                             where s.isAvailable == "y" 
                             select s;
                List<test_table> res = result.ToList();

                return Json(res, JsonRequestBehavior.AllowGet);
            }

            // Names are matched by prefix among available tests, so "Bl" matches "Blood Sugar".
            var matches = db.test_table.Where(s => s.test_name.StartsWith(testname) && s.isAvailable == "y");

            return Json(matches, JsonRequestBehavior.AllowGet);
        }

        //fetch all data of selection of edit test page
        public JsonResult specificTest()
        {

            int testid = int.Parse(Request["testid"]);

            test_table result = db.test_table.Find(testid);
            // An unknown id and a soft-deleted test both give false, so the caller cannot tell
            // them apart.
            if (result == null || result.isAvailable != "y")
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        //save updated data to database
        public JsonResult updateTest()
        {
            if (Session["username"] == null)
                return Json(false, JsonRequestBehavior.AllowGet);

            // int.Parse throws on a missing or non-numeric id.
            int id = int.Parse(Request["testid"]);
            test_table test = db.test_table.Find(id);

            test.test_name = Request["testname"];
            test.test_rate = int.Parse(Request["testrate"]);

            db.SaveChanges();
            return Json(true, JsonRequestBehavior.AllowGet);
        }

        //delete a test page
        public ActionResult DeleteExistTest()
        {
            if (Session["username"] == null)
                return RedirectToAction("login", "account");

            var result = from s in db.test_table
                         where  s.isAvailable == "y" 
                         select s;
            List<test_table> res = result.ToList();
            return View(res);
        }


        //delete a test in database
        public JsonResult deleteTest()
        {
            if (Session["username"] == null)
                return Json(false, JsonRequestBehavior.AllowGet);

            int id = int.Parse(Request["testid"]);
            test_table test = db.test_table.Find(id);

            // The row stays in the table, so Add_Test can bring it back under the same id.
            test.isAvailable = "n";

            db.SaveChanges();
            return Json(true, JsonRequestBehavior.AllowGet);
        }

        //for fetching all tests by hospital wise
        public ActionResult AllTestRates()
        {
            if (Session["username"] == null)
                return RedirectToAction("login", "account");

            var result = from s in db.test_table
                         where s.isAvailable == "y" 
                         select s;
            List<test_table> res = result.ToList();
            return View(res);

        }

    }
}
