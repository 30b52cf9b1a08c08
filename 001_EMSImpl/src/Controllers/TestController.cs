/*
 * Serves the api/test route mapped in EMSStartup through TestControllerImpl.
 */
namespace EMS.Impl.Controllers
{
    public class TestController : TestControllerImpl { }
}
