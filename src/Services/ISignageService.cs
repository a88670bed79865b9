using System.IO;

namespace BelleFen.DigitalDispalySignage.Services
{
    /// <summary>
    /// The portal calls the display client uses, from registration through schedule, settings and
    /// content to updates; most of them return raw response streams.
    /// </summary>
    public interface ISignageService
    {
        
        Stream Register(string registrationKey, string uuId,string osName,string appVersion);
        Stream GetComputerConfig();
        Stream GetCurrentSchedule();
        Stream GetSchedule();
        Stream GetSettings();
        Stream GetContent(int configId);
        Task DownLoadFile(string path,string saveToPath);
        void LoadRegistrationInformation();
        void ResetReboot();
        Task<Stream> GetUpdates();
    }

    
}
