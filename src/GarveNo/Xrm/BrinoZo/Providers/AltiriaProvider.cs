/*
 * Sends SMS messages and reads the account's remaining credit through a JSON REST service,
 * reporting failures through the Xrm plugin exception type. Both public methods follow the same
 * path: they build a DataContract request model carrying the credentials, serialize it to a UTF-8
 * JSON string, POST it to a relative action under a fixed base address, then deserialize the reply
 * and check that its status is "000". Any other status is turned into a Spanish message by the
 * string overload of ResolveErrorCode. HTTP-level failures go to the WebException overload, which
 * reads the error body as JSON. The nested model classes fix the JSON field names sent and
 * received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xrm.Sdk;

namespace GarveNo.Xrm.BrinoZo.Providers
{
    public class AltiriaProvider : ProviderBase
    {
        /// <summary>
        /// Sends one message to a single recipient. It returns normally only when the service
        /// answers with status "000"; every other outcome ends in an
        /// InvalidPluginExecutionException.
        /// </summary>
        public void SendSms(
            string username,
            string password,
            string senderName,
            string mobilePhoneNumber,
            string message,
            string messageId = null
        )
        {
            // Removes every non-digit character, so "+34 600-123-456" becomes "34600123456". The
            // leading plus and any separators never reach the service.
            mobilePhoneNumber = Regex.Replace(
                mobilePhoneNumber,
                @"\D",
                ""
            );

            // The UTF-8 setting controls how UploadString encodes the request body and decodes the
            // response text.
            using (var webClient = new WebClient { Encoding = Encoding.UTF8 })
            {
                // The trailing slash matters: without it, the relative action name passed to
                // UploadString would replace the last path segment instead of being appended.
                webClient.BaseAddress = "https://www.altiria.net/apirest/ws/";
                webClient.Headers[HttpRequestHeader.ContentType]
                    = "application/json;charset=utf-8;";

                webClient.Headers[HttpRequestHeader.Accept]
                    = "application/json";

                // The caller's senderName becomes the message's senderId. Building the model
                // inspects the message text, so a null message fails here, before any request is
                // sent.
                var request = new SendSmsRequestModel(
                    username,
                    password,
                    mobilePhoneNumber,
                    message,
                    senderName
                );

                string requestJson;

                // The request is serialized into a memory buffer and the bytes are decoded back
                // into a string, because UploadString takes the body as text.
                using (var memoryStream = new MemoryStream())
                {
                    new DataContractJsonSerializer(request.GetType())
                        .WriteObject(memoryStream, request);

                    requestJson = Encoding.UTF8.GetString(
                        memoryStream.ToArray()
                    );
                }

                try
                {
                    // UploadString throws WebException on transport errors and on non-success HTTP
                    // status codes. Those cases are handled by the catch below rather than by the
                    // status check.
                    string responseJson = webClient.UploadString(
                        "sendSms",
                        "POST",
                        requestJson
                    );

                    using (
                        var memoryStream = new MemoryStream(
                            Encoding.UTF8.GetBytes(responseJson)
                        )
                    )
                    {
                        memoryStream.Position = 0;

                        var response = (SendSmsResponseModel)new
                            DataContractJsonSerializer(
                                typeof(SendSmsResponseModel)
                            )
                            .ReadObject(memoryStream);

                        // Only "000" counts as success. For example, "020" throws with the
                        // authentication-error text. This exception is not a WebException, so it
                        // passes the catch below unchanged.
                        if (response.Status != "000")
                        {
                            throw new InvalidPluginExecutionException(
                                ResolveErrorCode(response.Status)
                            );
                        }
                    }
                }
                catch (WebException exception)
                {
                    // Transport failures are rethrown with either the service's own error text or
                    // the exception message.
                    throw new InvalidPluginExecutionException(
                        ResolveErrorCode(exception)
                    );
                }
            }
        }

        /// <summary>
        /// Returns the credit exactly as the service sends it, as a string. A non-"000" status
        /// still throws. An HTTP failure, however, returns the error text in place of the credit,
        /// so callers cannot tell the two results apart by type.
        /// </summary>
        public string GetCredit(
            string username,
            string password
        )
        {
            string credit;

            using (var webClient = new WebClient { Encoding = Encoding.UTF8 })
            {
                webClient.BaseAddress = "https://www.altiria.net/apirest/ws/";
                webClient.Headers[HttpRequestHeader.ContentType]
                    = "application/json;charset=utf-8;";

                webClient.Headers[HttpRequestHeader.Accept]
                    = "application/json";

                var request = new GetCreditRequestModel(
                    username,
                    password
                );

                string requestJson;

                using (var memoryStream = new MemoryStream())
                {
                    new DataContractJsonSerializer(request.GetType())
                        .WriteObject(memoryStream, request);

                    requestJson = Encoding.UTF8.GetString(
                        memoryStream.ToArray()
                    );
                }

                try
                {
                    string responseJson = webClient.UploadString(
                        "getCredit",
                        "POST",
                        requestJson
                    );

                    using (
                        var memoryStream = new MemoryStream(
                            Encoding.UTF8.GetBytes(responseJson)
                        )
                    )
                    {
                        memoryStream.Position = 0;

                        var response = (GetCreditResponseModel)new
                            DataContractJsonSerializer(
                                typeof(GetCreditResponseModel)
                            )
                            .ReadObject(memoryStream);

                        if (response.Status != "000")
                        {
                            throw new InvalidPluginExecutionException(
                                ResolveErrorCode(response.Status)
                            );
                        }

                        credit = response.Credit;
                    }
                }
                catch (WebException exception)
                {
                    // The error text is returned as the result instead of being thrown, unlike in
                    // SendSms.
                    credit = ResolveErrorCode(exception);
                }
            }

            return credit;
        }

        /// <summary>
        /// Maps a service status code to a Spanish description. Callers only pass non-success
        /// codes, but "000" is mapped as well. Codes without a case fall to the default branch, so
        /// "040" yields "Error code: 040".
        /// </summary>
        private string ResolveErrorCode(
            string status
        )
        {
            switch (status)
            {
                case "000":
                    return "Exito";

                case "001":
                    return "Error interno. Contactar con el soporte tecnico";

                case "002":
                    return
                        "Error de acceso al puerto seguro 443.Contactar con el soporte tecnico";

                case "010":
                    return "Error en el formato del numero de telefono";

                case "011":
                    return
                        "Error en el envıo de los parametros de la peticion o codificacion incorrecta.";

                case "013":
                    return
                        "El mensaje excede la longitud maxima permitida";

                case "014":
                    return "La peticion HTTP usa una codificacion de caracteres invalida";

                case "015":
                    return
                        "No hay destinatarios validos para enviar el mensaje";

                case "016":
                    return
                        "Destinatario duplicado";

                case "017":
                    return "Mensaje vacıo";

                case "018":
                    return
                        "Se ha excedido el maximo numero de destinatarios autorizado";

                case "019":
                    return
                        "Se ha excedido el maximo numero de mensajes autorizado";

                case "020":
                    return "Error en la autentificacion";

                case "022":
                    return
                        "El remitente seleccionado para el envıo no es valido";

                case "030":
                    return
                        "La url y el mensaje superan la longitud maxima permitida";

                case "031":
                    return
                        "La longitud de la url es incorrecta";

                case "032":
                    return
                        "La url contiene caracteres no permitidos";

                case "033":
                    return
                        "El puerto destino del SMS es incorrecto";

                case "034":
                    return
                        "El puerto origen del SMS es incorrecto";

                case "035":
                    return
                        "La web movil enlazada en el mensaje no pertenece al usuario";

                case "036":
                    return "La web movil enlazada en el mensaje no existe";

                case "037":
                    return
                        "Se ha excedido el maximo numero de webs moviles enlazadas en el mensaje";

                case "038":
                    return
                        "Error de sintaxis en la definicion del envıo con enlace a web movil";

                case "039":
                    return
                        "Error de sintaxis en la definicion de los parametros de la web movil parametrizada";

                default:
                    return "Error code: " + status;
            }
        }

        /// <summary>
        /// Builds the message for a failed HTTP call. When there is no response at all, such as a
        /// failed connection, the exception's own message is used. Otherwise the body is expected
        /// to be JSON with an "error" field. A body that does not deserialize makes ReadObject
        /// throw, and that exception leaves the caller's catch block in place of the plugin
        /// exception.
        /// </summary>
        private string ResolveErrorCode(
            WebException exception
        )
        {
            if (exception.Response == null)
            {
                return exception.Message;
            }

            var stream = exception.Response.GetResponseStream();

            // Disposing the reader also closes the response stream taken from the exception.
            using (var streamReader = new StreamReader(stream))
            {
                var responseJson = streamReader.ReadToEnd();

                using (
                    var memoryStream = new MemoryStream(
                        Encoding.UTF8.GetBytes(responseJson)
                    )
                )
                {
                    memoryStream.Position = 0;

                    var response = (ErrorResponseModel)new
                        DataContractJsonSerializer(
                            typeof(ErrorResponseModel)
                        )
                        .ReadObject(memoryStream);

                    // If the body has no "error" field, this is null.
                    return response.Error;
                }
            }
        }

        /// <summary>
        /// Login pair shared by both request types; it is serialized under the short names "login"
        /// and "passwd".
        /// </summary>
        [DataContract]
        public class CredentialsModel
        {
            [DataMember(Name = "login")]
            public string Login { get; set; }

            [DataMember(Name = "passwd")]
            public string Password { get; set; }
        }

        /// <summary>
        /// Message body plus the options that control how the service splits and encodes it.
        /// </summary>
        [DataContract]
        public class MessageModel
        {
            [DataMember(Name = "msg")]
            public string Message { get; set; }

            [DataMember(Name = "senderId")]
            public string SenderId { get; set; }

            /// <summary>
            /// The constructor always sets this to true.
            /// </summary>
            [DataMember(Name = "concat")]
            public bool Concat { get; set; }

            /// <summary>
            /// Either "unicode" or null, chosen by the request constructor from the message
            /// characters.
            /// </summary>
            [DataMember(Name = "encoding")]
            public string Encoding { get; set; }
        }

        [DataContract]
        public class SendSmsRequestModel
        {
            [DataMember(Name = "credentials")]
            public CredentialsModel Credentials { get; set; }
            [DataMember(Name = "destination")]
            public IEnumerable<string> Destination { get; set; }

            [DataMember(Name = "message")]
            public MessageModel Message { get; set; }

            /// <summary>
            /// The property initializer runs before the constructor body, so every serialized send
            /// request carries this source tag.
            /// </summary>
            [DataMember(Name = "source")]
            public string Source { get; set; } = "dynamics";

            /// <summary>
            /// Wraps the single destination in a one-element array, which matches the list shape of
            /// the "destination" field. Encoding becomes "unicode" when any character is above 127:
            /// "Hola" leaves it null, while "Año" selects "unicode" because 'ñ' is code 241. A null
            /// message makes Any throw ArgumentNullException.
            /// </summary>
            public SendSmsRequestModel(
                string login,
                string password,
                string destination,
                string message,
                string senderId = null
            )
            {
                Credentials = new CredentialsModel
                {
                    Login = login,
                    Password = password
                };

                Destination = new string[] { destination };

                Message = new MessageModel
                {
                    Message = message,
                    Concat = true,
                    SenderId = senderId,
                    Encoding = message.Any(c => c > 127)
                        ? "unicode"
                        : null
                };
            }
        }

        /// <summary>
        /// Only the status code is read from a send reply.
        /// </summary>
        [DataContract]
        public class SendSmsResponseModel
        {
            [DataMember(Name = "status")]
            public string Status { get; set; }
        }

        /// <summary>
        /// Shape of the body returned with a failed HTTP response, as read by the WebException
        /// overload.
        /// </summary>
        [DataContract]
        public class ErrorResponseModel
        {
            [DataMember(Name = "error")]
            public string Error { get; set; }
        }

        /// <summary>
        /// A credit query carries nothing but the credentials.
        /// </summary>
        [DataContract]
        public class GetCreditRequestModel
        {
            [DataMember(Name = "credentials")]
            public CredentialsModel Credentials { get; set; }

            public GetCreditRequestModel(
                string login,
                string password
            )
            {
                Credentials = new CredentialsModel
                {
                    Login = login,
                    Password = password
                };
            }
        }

        [DataContract]
        public class GetCreditResponseModel
        {
            [DataMember(Name = "status")]
            public string Status { get; set; }

            /// <summary>
            /// Kept as a string and passed through to the GetCredit caller without parsing.
            /// </summary>
            [DataMember(Name = "credit")]
            public string Credit { get; set; }
        }
    }
}
