// Stands in for the Google Drive v3 client library (Google.Apis.Drive.v3, not served): only the
// members GoogleDriveAction calls (files.list, files.create with and without media), built on the
// real Google.Apis request and resumable-upload layer. The service address is Drive's own unless
// the setting GOOGLE_DRIVE_BASE_URI (environment) points it elsewhere, e.g. at the local Drive
// server in stubs/GoogleDriveServer.
using System;
using System.Collections.Generic;
using System.IO;
using Google.Apis.Discovery;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Drive.v3
{
    public class DriveService : BaseClientService
    {
        public const string DefaultBaseUri = "https://www.googleapis.com/drive/v3/";

        public DriveService(Initializer initializer) : base(initializer)
        {
            Files = new FilesResource(this);
        }

        public override IList<string> Features => new string[0];

        public override string Name => "drive";

        public override string BaseUri =>
            BaseUriOverride ?? Environment.GetEnvironmentVariable("GOOGLE_DRIVE_BASE_URI") ?? DefaultBaseUri;

        public override string BasePath => "drive/v3/";

        public virtual FilesResource Files { get; }

        public class Scope
        {
            public const string Drive = "https://www.googleapis.com/auth/drive";
            public const string DriveFile = "https://www.googleapis.com/auth/drive.file";
        }
    }

    public abstract class DriveBaseServiceRequest<TResponse> : Google.Apis.Requests.ClientServiceRequest<TResponse>
    {
        protected DriveBaseServiceRequest(IClientService service) : base(service)
        {
        }

        /// <summary>Selects the fields of the response.</summary>
        [RequestParameter("fields", RequestParameterType.Query)]
        public virtual string Fields { get; set; }

        protected override void InitParameters()
        {
            base.InitParameters();
            AddQueryParameter("fields");
        }

        protected void AddQueryParameter(string name)
        {
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = false, ParameterType = "query" });
        }
    }

    public class FilesResource
    {
        private readonly IClientService service;

        public FilesResource(IClientService service)
        {
            this.service = service;
        }

        public virtual ListRequest List()
        {
            return new ListRequest(service);
        }

        public virtual CreateRequest Create(Data.File body)
        {
            return new CreateRequest(service, body);
        }

        public virtual CreateMediaUpload Create(Data.File body, Stream stream, string contentType)
        {
            return new CreateMediaUpload(service, body, stream, contentType);
        }

        public class ListRequest : DriveBaseServiceRequest<Data.FileList>
        {
            public ListRequest(IClientService service) : base(service)
            {
                InitParameters();
            }

            [RequestParameter("pageSize", RequestParameterType.Query)]
            public virtual int? PageSize { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            [RequestParameter("q", RequestParameterType.Query)]
            public virtual string Q { get; set; }

            public override string MethodName => "list";

            public override string HttpMethod => "GET";

            public override string RestPath => "files";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddQueryParameter("pageSize");
                AddQueryParameter("pageToken");
                AddQueryParameter("q");
            }
        }

        public class CreateRequest : DriveBaseServiceRequest<Data.File>
        {
            public CreateRequest(IClientService service, Data.File body) : base(service)
            {
                Body = body;
                InitParameters();
            }

            private Data.File Body { get; set; }

            protected override object GetBody() => Body;

            public override string MethodName => "create";

            public override string HttpMethod => "POST";

            public override string RestPath => "files";
        }

        public class CreateMediaUpload : Google.Apis.Upload.ResumableUpload<Data.File, Data.File>
        {
            public CreateMediaUpload(IClientService service, Data.File body, Stream stream, string contentType)
                : base(service, string.Format("/{0}/{1}{2}", "upload", service.BasePath, "files"), "POST", stream, contentType)
            {
                Body = body;
            }
        }
    }
}

namespace Google.Apis.Drive.v3.Data
{
    public class File : Google.Apis.Requests.IDirectResponseSchema
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public virtual string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public virtual string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("mimeType")]
        public virtual string MimeType { get; set; }

        [Newtonsoft.Json.JsonProperty("parents")]
        public virtual IList<string> Parents { get; set; }

        public virtual string ETag { get; set; }
    }

    public class FileList : Google.Apis.Requests.IDirectResponseSchema
    {
        [Newtonsoft.Json.JsonProperty("files")]
        public virtual IList<File> Files { get; set; }

        [Newtonsoft.Json.JsonProperty("nextPageToken")]
        public virtual string NextPageToken { get; set; }

        public virtual string ETag { get; set; }
    }
}
