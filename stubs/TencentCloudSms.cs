// Stand-in for the parts of the TencentCloud SDK (common types and SMS API 2019-07-11) that
// TencentCloudExamples.SendSms calls; no package registry serves that SDK here. No SMS can leave
// this machine: SendSmsSync writes each message it is given to the console and answers with one
// send status per number.
using System;
using System.Linq;
using Newtonsoft.Json;

namespace TencentCloud.Common
{
    public class Credential
    {
        public string SecretId { get; set; }
        public string SecretKey { get; set; }
    }

    public abstract class AbstractModel
    {
        public static string ToJsonString(object model)
        {
            return JsonConvert.SerializeObject(model);
        }
    }
}

namespace TencentCloud.Common.Profile
{
    public class HttpProfile
    {
        public string Endpoint { get; set; }
    }

    public class ClientProfile
    {
        public HttpProfile HttpProfile { get; set; }
    }
}

namespace TencentCloud.Sms.V20190711.Models
{
    public class SendSmsRequest : TencentCloud.Common.AbstractModel
    {
        public string SmsSdkAppid { get; set; }
        public string Sign { get; set; }
        public string TemplateID { get; set; }
        public string[] TemplateParamSet { get; set; }
        public string[] PhoneNumberSet { get; set; }
    }

    public class SendStatus : TencentCloud.Common.AbstractModel
    {
        public string PhoneNumber { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class SendSmsResponse : TencentCloud.Common.AbstractModel
    {
        public SendStatus[] SendStatusSet { get; set; }
        public string RequestId { get; set; }
    }
}

namespace TencentCloud.Sms.V20190711
{
    using TencentCloud.Sms.V20190711.Models;

    public class SmsClient
    {
        /// <summary>
        /// In this stub the credential, region and profile are ignored, unlike the SDK client,
        /// which uses them to sign its requests and choose the endpoint.
        /// </summary>
        public SmsClient(TencentCloud.Common.Credential credential, string region, TencentCloud.Common.Profile.ClientProfile profile)
        {
        }

        /// <summary>
        /// Nothing is sent here and every number gets code Ok at once, whereas the SDK posts the
        /// request and reports each number's real result.
        /// </summary>
        public SendSmsResponse SendSmsSync(SendSmsRequest request)
        {
            string[] numbers = request.PhoneNumberSet ?? new string[0];
            foreach (string number in numbers)
            {
                Console.WriteLine("SMS stand-in: to " + number + ", sign " + request.Sign + ", template " + request.TemplateID
                    + ", parameters [" + string.Join(", ", request.TemplateParamSet ?? new string[0]) + "]");
            }
            return new SendSmsResponse
            {
                SendStatusSet = numbers.Select(n => new SendStatus { PhoneNumber = n, Code = "Ok", Message = "written to the console, not sent" }).ToArray(),
                RequestId = Guid.NewGuid().ToString()
            };
        }
    }
}
