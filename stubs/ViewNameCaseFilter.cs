// Stands in for IIS's case-insensitive file system: under Mono a view is found only by its file's exact case, so
// the redirects to /account/login or /Home/addnewpatienttests would miss Views/Account/Login.cshtml and
// Views/Home/AddNewPatientTests.cshtml. Names the view lookups after the controller and action as they are written.
using System.Web.Mvc;

namespace Web_Project
{
    public class ViewNameCaseFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            filterContext.RouteData.Values["controller"] = filterContext.ActionDescriptor.ControllerDescriptor.ControllerName;
            filterContext.RouteData.Values["action"] = ((ReflectedActionDescriptor)filterContext.ActionDescriptor).MethodInfo.Name;
        }
    }
}
