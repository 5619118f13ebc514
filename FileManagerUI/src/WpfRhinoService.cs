/*
 * Sends the login and registration forms to the back end as JSON over HTTP and copies the replies
 * into shared singletons. It also moves a chosen preview into the selected list. UserLogin and
 * UserApply read their input from LoginInfo.Instance and RegisterInfo.Instance and post it through
 * PostJson. They publish the outcome on PubSub.Instance. A successful login also fills
 * Server.Instance with the database name, port, user and password that the reply carries.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using ViewModel;
using ViewModel.UserInfo;

namespace FileManagerUI
{
    /// <summary>
    /// The window's side of the services: login, registration and the panel of selected building
    /// prototypes. The planning and model commands go to AutoPlanning.RhinoService; here they do
    /// nothing.
    /// </summary>
    public class WpfRhinoService : IRhinoService
    {
        /// <summary>
        /// The address ends in a slash, so each endpoint name is appended to it directly, as in
        /// ServerUrl + "login".
        /// </summary>
        private const string ServerUrl = "http://" + Server.SERVER_ADDRESS + ":7193/";

        public void UserLogin()
        {
            var login = LoginInfo.Instance;
            string content = JsonConvert.SerializeObject(new { email = login.EmailAddress, password = login.Password });
            var reply = JsonConvert.DeserializeObject<ResponseWithUserId>(PostJson(ServerUrl + "login", content));
            // The server's message is published whether or not the login succeeded, so the reason
            // for a failure is passed on too.
            PubSub.Instance.LoginMessage = reply.Info;
            // The user id, the login flag and the database settings are copied only on success; a
            // failed reply leaves their earlier values in place.
            if (reply.Success)
            {
                login.UserId = reply.UserId;
                login.LoginSuccessful = true;
                Server.Instance.DatabaseName = reply.DatabaseName;
                Server.Instance.DatabasePort = reply.DatabasePort;
                Server.Instance.DatabaseUserId = reply.DatabaseUserId;
                Server.Instance.DatabasePassword = reply.DatabasePassword;
                GlobalSetting.Instance.IsAfterLogin = true;
            }
        }

        public void UserApply()
        {
            var register = RegisterInfo.Instance;
            string content = JsonConvert.SerializeObject(new { email = register.EmailAddress, password = register.Password, name = register.Name, company = register.CompanyName });
            var reply = JsonConvert.DeserializeObject<Response>(PostJson(ServerUrl + "register", content));
            // Only the success flag is kept here; unlike UserLogin, this method does not publish
            // the reply's message.
            PubSub.Instance.Registered = reply.Success;
        }

        /// <summary>
        /// Shows the preview of the imported prototype with that index among the selected ones.
        /// </summary>
        public void PanelAddBuildingPrototypeDisplay(string tag)
        {
            var previews = MainViewModel.Instance.BPrototypePreviewBitmapImages;
            // The tag is the preview's position as text. A tag that is not a number, or that lies
            // outside the list, adds nothing. For example, with three previews, tag "2" adds the
            // third preview and tag "3" is ignored.
            if (int.TryParse(tag, out int index) && index >= 0 && index < previews.Count)
            {
                MainViewModel.Instance.BPrototypeSelectedBitmapImages.Add(previews[index]);
            }
        }

        /// <summary>
        /// Posts the JSON and returns the reply's body.
        /// </summary>
        private static string PostJson(string address, string content)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            request.Method = "POST";
            request.ContentType = "application/json";
            // The length is the UTF-8 byte count rather than the character count, so non-ASCII
            // text in the JSON is measured correctly.
            request.ContentLength = bytes.Length;
            // With KeepAlive off, the connection is closed after each call instead of being kept
            // for reuse.
            request.KeepAlive = false;
            try
            {
                using (Stream reqStream = request.GetRequestStream())
                {
                    reqStream.Write(bytes, 0, bytes.Length);
                }
                // GetResponse throws a WebException for an error status or a failed connection.
                // Nothing here catches it, so it reaches the caller of UserLogin or UserApply.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            finally
            {
                // Abort runs both after the body has been read and after a throw, so the request
                // is ended either way.
                request.Abort();
            }
        }

        /// <summary>
        /// Returns true without looking at any document; this member and every one below it have no
        /// effect in this class.
        /// </summary>
        public bool CheckRhinoDocUnit() { return true; }
        public void UpdateSelectedBuildingPrototypeSuggestion() { }
        public void ResetManager(MainViewModel viewModel) { }
        public void UpdateDataWithLocation() { }
        public void RetrieveUserData() { }
        public void RetrieveData(MainViewModel viewModel) { }
        public void GetRedLine() { }
        public void GetMultiSetback() { }
        public void GetHighriseSetback() { }
        public void GetObstacle() { }
        public void GetResiBuilding() { }
        public void GetOtherBuilding() { }
        public void StartCalculation(MainViewModel viewModel) { }
        public void ShowCurrentCalData(MainViewModel viewModel) { }
        public void StartGeneration(MainViewModel viewModel) { }
        public void ShowCurrentDesignOption(MainViewModel viewModel) { }
        public void ShowCurrentOptionData(MainViewModel viewModel) { }
        public void ShowSunshineColoredLand(MainViewModel viewModel) { }
        public void ShowAnnotation(MainViewModel viewModel) { }
        public void ShowDetailPlan(MainViewModel viewModel) { }
        public void BakeCurrentDesignOption(MainViewModel viewModel) { }
        public void BakeBuildingProfileToCAD(MainViewModel viewModel) { }
        public void ReturnWithoutSaving() { }
        public void SaveAndReturn() { }
        public void ClearCalculationAndRestart() { }
        public void ClearAndRestart() { }
        public void ImportBuilding() { }
        public void ReadRatioDataExcute() { }
        public void AddBuildingPrototypeToTypeManagerExcute(EditViewModel.BuildingPrototype bPrototype) { }
        public void EditBuildingPrototypeExcute() { }
        public void DeleteBuildingPrototype() { }
        public void ClearBuildingPrototype() { }
        public void GetDualableComposition() { }
        public void AddImportedBuildingPrototype(int index) { }
        public void AddImportedBuildingPrototypeButtonClick(int index) { }
        public void EditImportedBuildingPrototypeButtonClick(int index) { }
        public void AddProject(MainViewModel viewModel) { }
        public void CalculateHeight(MainViewModel viewModel) { }
        public void ApplyCurrentBuildingEditor() { }
    }
}
