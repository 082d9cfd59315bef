/*
 * Sends single SMS messages and queries the account credit through the SMS gateway's JSON REST
 * API. The two public methods follow the same path: build a data-contract request object,
 * serialize it to a UTF-8 JSON string, POST it relative to the gateway base address, then
 * deserialize the reply into a response contract. A status of "000" means success, and any other
 * status code is turned into readable text by GetState(string). HTTP-level failures go through
 * GetState(WebException), which reads the error body. The nested classes fix the exact JSON field
 * names the gateway expects and returns.
 */
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;

internal sealed class AltiriaSmsClient : ISmsGateway
{
    /// <summary>
    /// Throws InvalidPluginExecutionException both when the gateway answers with a non-"000" status
    /// and when the HTTP call fails, so a normal return means the message was accepted. The destiny
    /// argument is never read.
    /// </summary>
    public void SendSms(string username, string password, string sender, string to, string message, string destiny = null)
    {
        ParameterValidator.RequireParameters(new[] { username, password });

        // Keeps only the digits of the number, e.g. "+34 600-123-456" becomes "34600123456", so
        // spaces, dashes and the plus sign never reach the gateway.
        to = Regex.Replace(to, "\\D", "");

        string post_URL = "sendSms";

        using (var wc = new NoKeepAliveWebClient())
        {
            wc.Encoding = Encoding.UTF8;
            wc.BaseAddress = "https://www.altiria.net/apirest/ws/";
            wc.Headers[HttpRequestHeader.ContentType] = "application/json;charset=utf-8;";
            wc.Headers[HttpRequestHeader.Accept] = "application/json";

            var postData = new SendSmsRequest(username, password, to, message, sender);

            string data;
            // DataContractJsonSerializer writes to a stream rather than a string, so the JSON is
            // written into memory and then decoded as UTF-8, matching the charset in the
            // Content-Type header.
            using (System.IO.MemoryStream json = new System.IO.MemoryStream())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(postData.GetType());
                serializer.WriteObject(json, postData);
                data = Encoding.UTF8.GetString(json.ToArray());
            }

            try
            {
                // The relative path is resolved against BaseAddress, so the request goes to the
                // sendSms endpoint under the API root.
                string result = wc.UploadString(post_URL, "POST", data);

                using (var MS = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(result)))
                {
                    MS.Position = 0;

                    var s = new DataContractJsonSerializer(typeof(SmsStatusResponse));
                    var jsonResult = (SmsStatusResponse)s.ReadObject(MS);

                    var states = jsonResult.Status;
                    if (states != "000")
                    {
                        // This exception is not a WebException, so it passes the catch below and
                        // reaches the caller carrying the mapped status text.
                        throw new InvalidPluginExecutionException(GetState(states));
                    }
                }

                return;
            }
            catch (WebException ex)
            {
                // For an HTTP error, the message comes from the JSON error body when the server
                // sent one, or from the exception text otherwise.
                throw new InvalidPluginExecutionException(GetState(ex));
            }
        }
    }

    /// <summary>
    /// Returns the credit as the string the gateway sent, with no parsing. A non-"000" status
    /// throws, but an HTTP failure returns the error text in place of the credit, so callers cannot
    /// tell the two apart by type alone.
    /// </summary>
    public string GetBalance(string username, string password)
    {
        ParameterValidator.RequireParameters(new[] { username, password });

        using (var wc = new NoKeepAliveWebClient())
        {
            wc.Encoding = Encoding.UTF8;
            wc.BaseAddress = "https://www.altiria.net/apirest/ws/";
            wc.Headers[HttpRequestHeader.ContentType] = "application/json;charset=utf-8;";
            wc.Headers[HttpRequestHeader.Accept] = "application/json";

            var postData = new CredentialsRequest(username, password);

            string data;
            using (System.IO.MemoryStream json = new System.IO.MemoryStream())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(postData.GetType());
                serializer.WriteObject(json, postData);
                data = Encoding.UTF8.GetString(json.ToArray());
            }

            try
            {
                // Only the credentials object is posted. The getCredit reply carries both status
                // and credit, so it is checked like a send reply before the credit is read.
                string result = wc.UploadString("getCredit", "POST", data);

                using (var MS = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(result)))
                {
                    MS.Position = 0;

                    var s = new DataContractJsonSerializer(typeof(CreditResponse));
                    var jsonResult = (CreditResponse)s.ReadObject(MS);

                    var states = jsonResult.Status;
                    if (states != "000")
                    {
                        throw new InvalidPluginExecutionException(GetState(states));
                    }

                    var credit = jsonResult.Credit;
                    return credit;
                }
            }
            catch (WebException ex)
            {
                var credit = GetState(ex);
                return credit;
            }
        }
    }

    /// <summary>
    /// Maps the gateway's three-digit status codes to Spanish messages for the exception text.
    /// "000" maps to the success text, although callers only pass non-"000" codes here. An unknown
    /// code such as "042" falls through to "Error code: 042".
    /// </summary>
    private string GetState(string errorCode)
    {
        switch (errorCode)
        {
            case "000":
                return "Exito";
            case "001":
                return "Error interno. Contactar con el soporte tecnico";
            case "002":
                return "Error de acceso al puerto seguro 443.Contactar con el soporte tecnico";
            case "010":
                return "Error en el formato del numero de telefono";
            case "011":
                return "Error en el envıo de los parametros de la peticion o codificacion incorrecta.";
            case "013":
                return "El mensaje excede la longitud maxima permitida";
            case "014":
                return "La peticion HTTP usa una codificacion de caracteres invalida";
            case "015":
                return "No hay destinatarios validos para enviar el mensaje";
            case "016":
                return "Destinatario duplicado";
            case "017":
                return "Mensaje vacıo";
            case "018":
                return "Se ha excedido el maximo numero de destinatarios autorizado";
            case "019":
                return "Se ha excedido el maximo numero de mensajes autorizado";
            case "020":
                return "Error en la autentificacion";
            case "022":
                return "El remitente seleccionado para el envıo no es valido";
            case "030":
                return "La url y el mensaje superan la longitud maxima permitida";
            case "031":
                return "La longitud de la url es incorrecta";
            case "032":
                return "La url contiene caracteres no permitidos";
            case "033":
                return "El puerto destino del SMS es incorrecto";
            case "034":
                return "El puerto origen del SMS es incorrecto";
            case "035":
                return "La web movil enlazada en el mensaje no existe";
            case "036":
                return "La web movil enlazada en el mensaje no pertenece al usuario";
            case "037":
                return "Se ha excedido el maximo numero de webs moviles enlazadas en el mensaje";
            case "038":
                return "Error de sintaxis en la definicion de los parametros de la web movil parametrizada";
            case "039":
                return "Error de sintaxis en la definicion del envıo con enlace a web movil";
            default:
                return "Error code: " + errorCode;
        }
    }

    /// <summary>
    /// With no response, as on a DNS or connection failure, only the exception message is
    /// available.
    /// </summary>
    private string GetState(WebException ex)
    {
        var resp = ex.Response;
        if (resp == null)
        {
            return ex.Message;
        }

        string result = "";
        using (var stream = resp.GetResponseStream())
        using (var reader = new StreamReader(stream))
        {
            // The error body is expected to be JSON with an "error" field. A non-JSON body makes
            // ReadObject throw a serialization exception that escapes from inside the caller's
            // catch block.
            result = reader.ReadToEnd(); // it contains the error details

            using (var MS = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(result)))
            {
                MS.Position = 0;

                var s = new DataContractJsonSerializer(typeof(ErrorResponse));
                var jsonResult = (ErrorResponse)s.ReadObject(MS);
                result = jsonResult.Error;
            }
        }
        return result;
    }

    /// <summary>
    /// Serialized with the keys "login" and "passwd", which the gateway requires inside the
    /// "credentials" object of every request.
    /// </summary>
    [DataContract]
    public class Credentials
    {
        private string login;
        private string password;

        [DataMember(Name = "login")]
        public string Login
        {
            get { return login; }
            set { login = value; }
        }

        [DataMember(Name = "passwd")]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
    }

    /// <summary>
    /// Concat and Encoding control how the gateway handles long and non-ASCII texts. A null
    /// Encoding is still written, as "encoding":null, because DataContractJsonSerializer emits
    /// default values unless told otherwise.
    /// </summary>
    [DataContract]
    public class SmsMessage
    {
        private string text;
        private string senderId;
        private bool concat;
        private string encoding;

        [DataMember(Name = "msg")]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        [DataMember(Name = "senderId")]
        public string SenderId
        {
            get { return senderId; }
            set { senderId = value; }
        }

        [DataMember(Name = "concat")]
        public bool Concat
        {
            get { return concat; }
            set { concat = value; }
        }

        [DataMember(Name = "encoding")]
        public string Encoding
        {
            get { return encoding; }
            set { encoding = value; }
        }
    }

    /// <summary>
    /// The root JSON body for sendSms. "destination" is serialized as a JSON array even though only
    /// one number is ever placed in it.
    /// </summary>
    [DataContract]
    public class SendSmsRequest
    {
        private Credentials credentials;
        private IEnumerable<string> destinations;
        private SmsMessage message;
        /// <summary>
        /// Every request reports its origin as "dynamics" unless Source is overwritten after
        /// construction.
        /// </summary>
        private string source = "dynamics";

        [DataMember(Name = "credentials")]
        public Credentials Credentials
        {
            get { return credentials; }
            set { credentials = value; }
        }

        [DataMember(Name = "destination")]
        public IEnumerable<string> Destinations
        {
            get { return destinations; }
            set { destinations = value; }
        }

        [DataMember(Name = "message")]
        public SmsMessage Message
        {
            get { return message; }
            set { message = value; }
        }

        [DataMember(Name = "source")]
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// _text must not be null, because the Any call below throws on a null sequence.
        /// </summary>
        public SendSmsRequest(string _username, string _password, string _destination, string _text, string _sender = null)
        {
            Credentials = new Credentials() { Login = _username, Password = _password };
            // Wraps the single number in an array to match the gateway's list-shaped "destination"
            // field.
            Destinations = new[]
            {
                _destination
            };
            // Sets the encoding to "unicode" when any character is above 127. For example, "Hola"
            // leaves it null, while "Año" contains ñ (code 241) and selects "unicode". Concat is
            // always true.
            Message = new SmsMessage
            {
                Text = _text,
                Concat = true,
                SenderId = _sender,
                Encoding = _text.Any(a => a > 127) ? "unicode" : null
            };
        }
    }

    /// <summary>
    /// Reads only the "status" field of a send reply. Any other fields in the reply are ignored by
    /// the serializer.
    /// </summary>
    [DataContract]
    public class SmsStatusResponse
    {
        private string status;

        [DataMember(Name = "status")]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }
    }

    /// <summary>
    /// Used only to pull the "error" text out of an HTTP error body.
    /// </summary>
    [DataContract]
    public class ErrorResponse
    {
        private string error;

        [DataMember(Name = "error")]
        public string Error
        {
            get { return error; }
            set { error = value; }
        }
    }

    /// <summary>
    /// The body for getCredit, which carries only the credentials and no message data.
    /// </summary>
    [DataContract]
    public class CredentialsRequest
    {
        private Credentials credentials;

        [DataMember(Name = "credentials")]
        public Credentials Credentials
        {
            get { return credentials; }
            set { credentials = value; }
        }

        public CredentialsRequest(string _username, string _password)
        {
            Credentials = new Credentials() { Login = _username, Password = _password };
        }
    }

    /// <summary>
    /// Credit is kept as a string, so whatever numeric format the gateway uses reaches the caller
    /// unchanged.
    /// </summary>
    [DataContract]
    public class CreditResponse
    {
        private string status;
        private string credit;

        [DataMember(Name = "status")]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        [DataMember(Name = "credit")]
        public string Credit
        {
            get { return credit; }
            set { credit = value; }
        }
    }
}
