namespace Alrenex.Talvivex.Common.IPC.Contracts.Helpers
{
    /// <summary>
    /// Project operation ids (target Common.TargetIdProject).
    /// </summary>
    public enum ProjectServiceOperations : ushort
    {
        DownloadProject = Common.ProjectOpIdDownloadProject,
        UploadProject = Common.ProjectOpIdUploadProject,
        DownloadProjectFormat = Common.ProjectOpIdDownloadProjectFormat,
        UploadProjectFormat = Common.ProjectOpIdUploadProjectFormat
    }

    /// <summary>
    /// ApiResult.ResultCode values; zero is success.
    /// </summary>
    public enum ApiResultCode
    {
        Success = 0
    }
}
