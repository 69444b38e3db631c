/*
 * Carries a single user number and nothing else.
 */
namespace Albelio.Solrimex.Api
{
    public class ApiCloudSheet
    {
        public int ApiUser_Id { get; set; }
    }
}
