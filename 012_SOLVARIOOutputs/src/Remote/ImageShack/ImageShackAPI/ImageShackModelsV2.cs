using System;
using Newtonsoft.Json;

namespace SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI
{
    /// <summary>
    /// The error object of a failed ImageShack v2 reply.
    /// </summary>
    public class ErrorResponseV2
    {
        /// <summary>
        /// Int32 rather than a nullable type, so a reply without "error_code" deserializes with
        /// Code 0 instead of failing.
        /// </summary>
        [JsonProperty("error_code")]
        public Int32 Code { get; set; }

        [JsonProperty("error_message")]
        public String Message { get; set; }
    }

    /// <summary>
    /// One uploaded image in an ImageShack v2 reply.
    /// </summary>
    public class ImageModelV2
    {
        /// <summary>
        /// Kept as a string, the same type DeleteImageRequestV2 takes for the image to remove.
        /// </summary>
        [JsonProperty("id")]
        public String Id { get; set; }

        [JsonProperty("direct_link")]
        public String DirectLink { get; set; }
    }

    /// <summary>
    /// Adds "user" and "password" to whatever ImageShackRequestV2 serializes, so both travel in the
    /// JSON body.
    /// </summary>
    public class AuthenticateRequestV2 : ImageShackRequestV2
    {
        public AuthenticateRequestV2(String user, String password)
        {
            User = user;
            Password = password;
        }

        [JsonProperty("user")]
        public String User { get; set; }

        [JsonProperty("password")]
        public String Password { get; set; }
    }

    public class DeleteImageRequestV2 : ImageShackRequestV2
    {
        public DeleteImageRequestV2(String imageId)
        {
            ImageId = imageId;
        }

        /// <summary>
        /// Ignored by Json.NET, so the id is never written into the serialized request body.
        /// </summary>
        [JsonIgnore]
        public String ImageId { get; set; }
    }

    /// <summary>
    /// An error reported by the ImageShack service, with its error code.
    /// </summary>
    public class ImageShackException : Exception
    {
        /// <summary>
        /// Code is set only here; the message goes to Exception so Message reads as usual.
        /// </summary>
        public ImageShackException(Int32 code, String message) : base(message) { Code = code; }
        public Int32 Code { get; private set; }
    }

    /// <summary>
    /// These subclasses add nothing but their type, so callers can catch one kind of failure; each
    /// keeps the code it was built with.
    /// </summary>
    public class SystemErrorException : ImageShackException { public SystemErrorException(Int32 code, String message) : base(code, message) { } }
    public class MissingRequiredParameterException : ImageShackException { public MissingRequiredParameterException(Int32 code, String message) : base(code, message) { } }
    public class InvalidParameterValueException : ImageShackException { public InvalidParameterValueException(Int32 code, String message) : base(code, message) { } }
    public class ServiceFailureException : ImageShackException { public ServiceFailureException(Int32 code, String message) : base(code, message) { } }
    public class InvalidApiKeyOrAuthTokenException : ImageShackException { public InvalidApiKeyOrAuthTokenException(Int32 code, String message) : base(code, message) { } }
    public class InvalidEmailOrPasswordException : ImageShackException { public InvalidEmailOrPasswordException(Int32 code, String message) : base(code, message) { } }
    public class AuthenticationFailureException : ImageShackException { public AuthenticationFailureException(Int32 code, String message) : base(code, message) { } }
}
