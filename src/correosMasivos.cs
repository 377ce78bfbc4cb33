/*
 * Sends one SendinBlue transactional mail. It builds the JSON body from index-paired arrays (cc
 * addresses with names, attachment URLs with names, parameter names with values), posts it with
 * the api-key header and turns the HTTP outcome into a bool. In each pair the second array must be
 * at least as long as the first, or indexing throws; its extra items are ignored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace VigiaApi
{
    public class correosMasivos
    {
        /// <summary>
        /// Sends one transactional mail through SendinBlue. An empty subject is left out, so the
        /// template's own subject is used. Returns true when the service accepts the message.
        /// </summary>
        public bool EnviarCorreosSendinBlueMasivo(string[] toEmail, string[] bccmail, string[] ccname, string[] ccmail, string[] adjuntos, string[] adjuntosNombre, string[] parametrosNombre, string[] parametros, string asunto, int tipoEmail, string key, string plantilla)
        {
            string url = "https://api.sendinblue.com/v3/smtp/email";

            JObject correo = new JObject
            {
                ["templateId"] = Convert.ToInt32(plantilla),
                ["to"] = new JArray(toEmail.Select(email => new JObject { ["email"] = email })),
                ["bcc"] = new JArray(bccmail.Select(email => new JObject { ["email"] = email })),
                ["params"] = new JObject(parametrosNombre.Select((nombre, i) => new JProperty(nombre, parametros[i])))
            };
            // cc is added only when it has addresses, while to and bcc are always sent, even when
            // empty.
            if (ccmail.Length > 0)
            {
                correo["cc"] = new JArray(ccmail.Select((email, i) => new JObject { ["email"] = email, ["name"] = ccname[i] }));
            }
            // Attachments are paired before filtering, so names stay with their URLs: adjuntos
            // {"", "u2"} with names {"a", "b"} sends only {url u2, name b}.
            var adjuntosCorreo = adjuntos.Select((adjunto, i) => new JObject { ["url"] = adjunto, ["name"] = adjuntosNombre[i] })
                                         .Where(adjunto => adjunto["url"].ToString() != "").ToList();
            if (adjuntosCorreo.Count > 0)
            {
                correo["attachment"] = new JArray(adjuntosCorreo);
            }
            if (asunto != "")
            {
                correo["subject"] = asunto;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers["api-key"] = key;
            byte[] requestDataBytes = Encoding.UTF8.GetBytes(correo.ToString(Formatting.None));
            // The length is the UTF-8 byte count, not the string length, because accented
            // characters take two or more bytes.
            request.ContentLength = requestDataBytes.Length;

            try
            {
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(requestDataBytes, 0, requestDataBytes.Length);
                }
                // For most non-2xx statuses GetResponse throws WebException, which reaches the
                // catch. The range test covers any status returned without an exception.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode >= 200 && (int)response.StatusCode < 300;
                }
            }
            catch (WebException)
            {
                // The service refused the message or could not be reached.
                return false;
            }
        }
    }
}
