using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using NScrape;
using NScrape.Forms;
using NScrape.Forms.Html;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// A form posted to one of the portal's service actions. The reply is read as
    /// <typeparamref name="T"/>: JSON is deserialized, a property list is passed to the constructor of
    /// <typeparamref name="T"/> that takes a <see cref="Stream"/>.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the reply.
    /// </typeparam>
    internal class AppleHtmlForm<T> : BasicHtmlForm
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppleHtmlForm{T}"/> class.
        /// </summary>
        /// <param name="webClient">
        /// The web client to use to submit this form.
        /// </param>
        /// <param name="url">
        /// The URL to submit the form to.
        /// </param>
        public AppleHtmlForm(IWebClient webClient, Uri url)
            : base(webClient)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            this.Attributes["action"] = url.ToString();
            this.Attributes["method"] = "post";
            this.ExpectedType = WebResponseType.Json;
        }

        /// <summary>
        /// Gets or sets the content type the form is posted as (the form's enctype); null posts the
        /// body without a content type.
        /// </summary>
        public string ContentType
        {
            get
            {
                this.Attributes.TryGetValue("enctype", out string contentType);
                return contentType;
            }

            set
            {
                this.Attributes["enctype"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the CSRF token, sent as the <c>csrf</c> request header.
        /// </summary>
        public string Csrf { get; set; }

        /// <summary>
        /// Gets or sets the CSRF time stamp, sent as the <c>csrf_ts</c> request header.
        /// </summary>
        public string CsrfTs { get; set; }

        /// <summary>
        /// Gets or sets the kind of response the portal must answer with.
        /// </summary>
        public WebResponseType ExpectedType { get; set; }

        /// <summary>
        /// Posts the form and reads the reply.
        /// </summary>
        /// <returns>
        /// The reply of the portal.
        /// </returns>
        public new T Submit()
        {
            var request = new PostWebRequest(this.ActionUrl, this.EncodeFormData())
            {
                ContentType = this.ContentType,
            };

            if (this.Csrf != null)
            {
                request.Headers.Add("csrf", this.Csrf);
            }

            if (this.CsrfTs != null)
            {
                request.Headers.Add("csrf_ts", this.CsrfTs);
            }

            WebResponse response = this.WebClient.SendRequest(request);

            if (response.ResponseType == WebResponseType.Exception)
            {
                var exceptionResponse = (ExceptionWebResponse)response;
                throw new DeveloperCenterException($"The request to {this.ActionUrl} failed. {exceptionResponse.Exception?.Message}", exceptionResponse.Exception);
            }

            if (response.ResponseType != this.ExpectedType)
            {
                throw new DeveloperCenterException($"The request to {this.ActionUrl} returned a {response.ResponseType} response, but a {this.ExpectedType} response was expected.");
            }

            if (response is JsonWebResponse json)
            {
                return JsonConvert.DeserializeObject<T>(json.Json);
            }

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(((XmlWebResponse)response).Xml)))
            {
                return (T)Activator.CreateInstance(typeof(T), stream);
            }
        }

        /// <summary>
        /// Adds an input field to the form.
        /// </summary>
        /// <param name="name">
        /// The name of the field.
        /// </param>
        /// <param name="value">
        /// The value of the field.
        /// </param>
        protected void AddInput(string name, string value)
        {
            this.Controls.Add(new InputHtmlFormControl(name, value));
        }
    }
}
