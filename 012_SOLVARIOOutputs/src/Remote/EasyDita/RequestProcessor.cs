/*
 * Sends an HttpWebRequest synchronously, reads the whole response body as a string, echoes it to
 * the console and returns what the given parser makes of it.
 */
using System;
using System.IO;
using System.Net;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class RequestProcessor
    {
        public static T DoRequest<T>(HttpWebRequest request, IResponseParser<T> responseParser)
        {
            // GetResponse throws a WebException for error statuses, so the parser only sees
            // successful responses.
            using (Stream stream = request.GetResponse().GetResponseStream())
            {
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    var responseData = streamReader.ReadToEnd();
                    Console.WriteLine(responseData);
                    return responseParser.InterpretResponse(responseData);
                }

            }
        }
    }
}
