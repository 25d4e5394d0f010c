// Stand-in for the car's proxi configuration service (Microsoft.Automotive.Proxi): the car type is
// the "cartype" line of the car's text file (quoted to keep its spaces), empty when there is none.
namespace Microsoft.Automotive.Proxi
{
    public static class ProxiService
    {
        public static string CarType
        {
            get { return CarFile.Value("cartype") ?? string.Empty; }
        }
    }
}
