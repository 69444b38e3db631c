/*
 * Pairs a file name with the file's full content held in memory as a byte array.
 */
namespace Albelio.Solrimex.Api
{
    public  class ApiFile
    {
        public string FileName { get; set; }
        public byte[] FileStream { get; set; }
    }
}
