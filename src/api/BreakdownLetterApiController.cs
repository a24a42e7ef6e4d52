/*
 * Declares a controller whose only member is an empty parameterless constructor.
 */
using System.Web;
using System.Web.Mvc;

namespace ITSM.Controllers.api
{
    public class BreakdownLetterApiController : Controller
    {
        public BreakdownLetterApiController()
        {

        }
    }
}
