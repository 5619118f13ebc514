/*
 * Drives the account, image-upload and prototype-upload services through their own methods against
 * the service that .ci/services starts. PubSub and the user-info objects carry the inputs and the
 * results between calls. The tests create RegisterInfo, LoginInfo or CurrentProjectInfo with new
 * and never pass them on, so the services are expected to read them as shared instances. Call
 * reaches private instance or static members by reflection and unwraps the invocation exception.
 */
using System;
using System.Drawing;
using System.Reflection;
using AutoPlanning.Database;
using FileManagerUI;
using Newtonsoft.Json;
using ViewModel;
using ViewModel.UserInfo;
using Xunit;

namespace AutoPlanning.Tests
{
    /// <summary>
    /// The back end's services through the project's own calls, against the stand-in that
    /// .ci/services starts on port 7193.
    /// </summary>
    [Collection("Database")]
    public class ServiceTests
    {
        private static object Call(object target, string method, params object[] args)
        {
            // A Type target means a static call, so null is passed as the instance.
            var type = target as Type ?? target.GetType();
            try
            {
                return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                // Unwrapping lets Assert.Throws see the service's own exception type. Otherwise
                // every failure would arrive as a TargetInvocationException.
                throw e.InnerException;
            }
        }

        [Fact]
        public void RegisteredAccountLogsInWithTheDatabaseSettings()
        {
            new PubSub();
            // A fresh address on each run keeps the first registration from colliding with
            // accounts left by earlier runs.
            string email = Guid.NewGuid() + "@example.com";
            new RegisterInfo { EmailAddress = email, Password = "secret", Name = "张三", CompanyName = "设计院" };
            var service = new WpfRhinoService();
            service.UserApply();
            Assert.True(PubSub.Instance.Registered);
            // Applying again with the same address is expected to be refused.
            service.UserApply();
            Assert.False(PubSub.Instance.Registered);

            var login = new LoginInfo { EmailAddress = email, Password = "wrong" };
            service.UserLogin();
            Assert.Equal("密码错误", PubSub.Instance.LoginMessage);
            Assert.False(login.LoginSuccessful);

            login.Password = "secret";
            // The name is cleared so the test can see login fill it back in from the account's
            // database settings.
            Server.Instance.DatabaseName = null;
            // The last step shows the menu through MainViewModel, which cannot load here.
            Assert.ThrowsAny<Exception>(() => service.UserLogin());
            // The exception comes after the message and the settings are set, so they are checked
            // after it.
            Assert.Equal("登录成功", PubSub.Instance.LoginMessage);
            Assert.True(login.LoginSuccessful);
            Assert.True(login.UserId > 0);
            Assert.Equal("autoplanning", Server.Instance.DatabaseName);
            Assert.Equal(3306u, Server.Instance.DatabasePort);
        }

        [Fact]
        public void PreviewComesBackAndIsRemovedWithItsGeneration()
        {
            new CurrentProjectInfo { Name = "预览 测试", ProjectId = Guid.NewGuid().ToString() };
            var preview = new Bitmap(4, 3);
            preview.SetPixel(1, 2, Color.Red);
            string generationId = Guid.NewGuid().ToString();
            var uploader = new Uploader();

            // The reply's Info is the key the image is later fetched by.
            var reply = JsonConvert.DeserializeObject<Response>((string)Call(uploader, "UploadBitmapFile", preview, generationId, "UploadGenerationPreview"));
            Assert.True(reply.Success);
            var back = (Bitmap)Call(typeof(Reader), "DownloadImage", "http://images.example:7193/GetBitmap", reply.Info);
            Assert.Equal(preview.Size, back.Size);
            Assert.Equal(Color.Red.ToArgb(), back.GetPixel(1, 2).ToArgb());

            uploader.HardCleanGeneration(generationId);
            // Once its generation is removed, the same download is expected to fail.
            Assert.ThrowsAny<Exception>(() => Call(typeof(Reader), "DownloadImage", "http://images.example:7193/GetBitmap", reply.Info));
        }

        [Fact]
        public void RefusedUploadEndsInTheCodesOwnError()
        {
            new CurrentProjectInfo();
            // With this flag set and only a 2 by 2 preview, the upload is expected to end in an
            // InvalidOperationException carrying the code's own message.
            Uploader.RefreshCreatingBuildingPrototype = true;
            var prototype = new BuildingPrototype { PreviewBitmap = new Bitmap(2, 2) };
            var error = Assert.Throws<InvalidOperationException>(() => Call(new Uploader(), "BasicBuildingPrototypeData", prototype));
            Assert.Contains("预览图生成/上传错误", error.Message);
        }
    }
}
