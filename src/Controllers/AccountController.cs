using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Helpers;
using System.Web.Configuration;
using Web_Project.Model;
using System.Net;
using System.Net.Mail;


namespace Web_Project.Controllers
{
    public class AccountController : Controller
    {
        //instance of model
        Database1Entities5 db = new Database1Entities5();

        //dispalys forget password page 
        public ActionResult ForgetPassword()
        {
            return View();
        }

        //logg out user 
        public ActionResult Logout()
        {
            // Both keys are cleared. The other actions treat a null "username" as logged out.
            Session["username"] = null;
            Session["user_id"] = null;
            return RedirectToAction("Login","Account");
        }

        //confirm recovery of password 
        public JsonResult confirmRecovery()
        {
            string username = Request["username"];
            string color = Request["color"];
            List<user> info = db.users.Where(s => s.username == username && s.fav_color == color).ToList();


            // The username and color must match exactly one row. Zero or duplicate matches clear
            // any earlier recovery marker, so a stale confirmation cannot be reused.
            if (info.Count == 1)
            {
                Session["recovery_username"] = username;
                return Json(true, JsonRequestBehavior.AllowGet);
            }

            else
            {
                Session["recovery_username"] = null;
                return Json(false, JsonRequestBehavior.AllowGet);
            }
        }
        //display update new password page 
        public ActionResult UpdatePassword()
        {
            return View();
        }
        
        //save new password of the user
        public JsonResult updatePasswrd ()
        {
            string username = Request["username"];
            string passwrd = Request["pwd"];

            string recoveryUsername = Session["recovery_username"] as string;
            // Only a username that confirmRecovery just matched in this session may be changed. A
            // missing session marker or a different username is rejected before any database
            // access.
            if (username == null || recoveryUsername == null || !recoveryUsername.Equals(username))
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }

            List<user> updatepwd = db.users.Where(s => s.username == username).ToList();
            if (updatepwd.Count != 1)
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }
            updatepwd[0].password = Crypto.HashPassword(passwrd);

            // SaveChanges returns the number of affected rows. Zero means nothing was written, and
            // the session is left as it was.
            if (db.SaveChanges() > 0)
            {
             
                // The marker is cleared only after the hash is saved, so one confirmation allows
                // one password change. The user is then logged in with the same session keys that
                // authenticateUser sets.
                Session["recovery_username"] = null;
                Session["username"] = updatepwd[0].username;
                Session["user_id"] = updatepwd[0].Id;

                return Json(true, JsonRequestBehavior.AllowGet);
            }
            return Json(false, JsonRequestBehavior.AllowGet);
        }

        //display login page
        public ActionResult Login()
        {
            // A user who is already logged in skips the login view.
            if(Session["username"] != null)
            return RedirectToAction("SearchExistPatient", "home"); // Redirect Them to They View

            return View();
        }

        //on every new login page post check against database
         public JsonResult authenticateUser()
        {
            string uname = Request["nam"]; // Getting UserName From Post
            string password = Request["pwd"]; // Getting Password From Post
            Boolean isExist = false;

            List<user> users = db.users.ToList();
            foreach (var item in users)
                {

                 // Stored passwords are Crypto.HashPassword hashes, so they are checked with
                 // VerifyHashedPassword and never compared as plain strings. The loop stops at the
                 // first matching row.
                 if (uname.Equals(item.username) && Crypto.VerifyHashedPassword(item.password, password))
                    {

                        isExist = true;// User Exist 
                        Session["username"] = item.username; // Set UserName To Session
                        Session["user_id"] = item.Id; // Userset User_ID To Session



                        break;
                    }

            }

            return Json(isExist, JsonRequestBehavior.AllowGet); // return isAvaiable
        }

        //when user want to login for very first time
        //display sign up model where a user can create new account
        public ActionResult SignUp()
        {
            return View();
        }

        //display contact us page
        public ActionResult ContactUs()
        {
            return View();
        }


        //send the contact us message by email
        public JsonResult sendEmail()
        {
            // Any failure, including an address that cannot be parsed or a send error, yields
            // false instead of an error page.
            try
            {
                string subjectUser = Request["subject"];
                string bodyUser = Request["message"];
                string emailfrom = Request["emailfrom"];
                string nameFrom = Request["name"];



                MailAddress from = new MailAddress("inquiry@mailbox.example", "By Solvotec.com");
                MailAddress to = new MailAddress("inquiry@mailbox.example");
                const string fromPassword = "YOUR_SMTP_PASSWORD";

                string body = bodyUser + emailfrom;

                using (var smtp = new SmtpClient
                {
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(from.Address, fromPassword)
                })
                using (var message = new MailMessage(from, to))
                {
                    message.IsBodyHtml = true;
                    message.Subject = subjectUser;
                    message.Body = body;
                    // Timeout is in milliseconds: 200000 is 200 seconds.
                    smtp.Timeout = 200000;
                    smtp.Send(message);
                }

                return Json(true, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex);
                return Json(false, JsonRequestBehavior.AllowGet);
            }

        }


        public JsonResult ifUsernameAvailable()
        {
            string uname = Request["user"]; // Getting UserName From Post

            List<user> users = db.users.Where(s => s.username == uname).ToList();

            bool isAvailable = true; // username is unique
            // Any existing row, however many, makes the name unavailable.
            if (users.Count != 0)
                isAvailable = false; // username is not unique

            return Json(isAvailable, JsonRequestBehavior.AllowGet); // return isAvaiable
        }



        public JsonResult addAdmin() // ADD User
        {
        
            string admin_pass = Request["admin_passwd"]; // this field is not under user table ... ignore it

            // On a mismatch this returns a message string instead of false, so callers must tell a
            // string apart from a boolean.
            if (!admin_pass.Equals(WebConfigurationManager.AppSettings["admin_passwd"])) // it will only match if admin password is correct...else simply retrun false
                return Json("Administrator Password is Incorrect.", JsonRequestBehavior.AllowGet); // Return Json False

            user u = new user(); // Instance of User Model

            u.name = Request["name"];
            u.username = Request["user"];
            // Hashed the same way as in updatePasswrd, so authenticateUser can verify it.
            u.password = Crypto.HashPassword(Request["pass"]);
            u.fav_color = Request["color"];



            db.users.Add(u); // Add Object of User To Database
            if (db.SaveChanges() > 0) // After sucesfull save to database (return value count affected rows)
                return Json(true, JsonRequestBehavior.AllowGet); // Return Json True
            else
                return Json(false, JsonRequestBehavior.AllowGet); // Return Json False

        }

    }
}
