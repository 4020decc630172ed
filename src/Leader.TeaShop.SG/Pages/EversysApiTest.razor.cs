/*
 * Authorized test page at /EversysApi that drives an injected EversysApiService one call at a time
 * and shows each outcome as text. Each action method first removes its own entry from results,
 * which is keyed by the method's nameof. It then calls the service with the page's current field
 * values and stores the outcome under that key. A getter's output is stored as indented JSON, with
 * enums written as names by jsonSettings, or as "<Error>" when the call returns false. Commands
 * store the ToString of whatever the service returns. Parameter objects for several commands are
 * held as editable JSON text, seeded from default-constructed objects and deserialized at call
 * time.
 */
using BlazorBootstrap;
using EversysApi;
using EversysApi.DataObject;
using EversysApi.Defines;
using Common.Utils;
using Leader.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Reflection;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;


namespace Leader.Pages
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Microsoft.AspNetCore.Components.Route($"/EversysApi")]
    public partial class EversysApiTest : ComponentBaseEx
    {
        /// <summary>
        /// Every action on the page goes through this service, and ComPort reads and writes its
        /// port setting directly.
        /// </summary>
        [Inject]
        public EversysApiService eversysApi { get; set; }

        [Inject]
        private IConfiguration config { get; set; }



        private string[] PictureNames = new string[]
        {
            "ld_menuMain.jpg",
            "LD_BLUE.JPG",
            "ld_blueSelect.jpg",
            "LD_GRAY.jpg",
            "ld_graySelect.jpg",
            "LD_RED.JPG",
            "ld_redSelect.jpg"
        };

        public override double FPS { get; set; } = 2;

        /// <summary>
        /// Maps an image index to an image path; SetImage reads from here.
        /// </summary>
        private Dictionary<int, string> Images = new Dictionary<int, string>();

        /// <summary>
        /// Looks up the path for index and, only if one exists, writes it to ConfigDb under the
        /// service's Section with the key from ImageKey(index). An unknown index does nothing and
        /// writes nothing.
        /// </summary>
        void SetImage(int index)
        {
            if (Images.TryGetValue(index, out var imagePath))
            {
                ConfigDb.Instance.UpdateRow(EversysApiService.Section, EversysApiService.ImageKey(index), imagePath);
            }
        }

        /// <summary>
        /// Has no local storage, so a value set here changes the service's port at once and a read
        /// always reflects the service's current value.
        /// </summary>
        private int ComPort
        {
            get => eversysApi.ComPort;
            set => eversysApi.ComPort = value;
        }


        /// <summary>
        /// Holds one display string per action, keyed by the action method's nameof, so the markup
        /// can fetch each result by the same name.
        /// </summary>
        private Dictionary<string, string> results = new Dictionary<string, string>();
        /// <summary>
        /// Returns null when the key is absent, because TryGetValue leaves result at its default,
        /// so an action that has never run or whose call threw shows nothing.
        /// </summary>
        string GetResult(string key)
        {
            results.TryGetValue(key, out var result);
            return result;
        }

        /// <summary>
        /// A missing key is a no-op. Each action calls this before calling the service, so if the
        /// service call throws, no stale result from an earlier run stays on screen.
        /// </summary>
        void ClearResult(string key)
        {
            if (results.ContainsKey(key))
                results.Remove(key);
        }

        #region For API head

        /// <summary>
        /// On success the output object is serialized with jsonSettings, so enum members appear as
        /// names; on failure the entry becomes "&lt;Error&gt;". The other Get methods below follow
        /// the same pattern.
        /// </summary>
        void GetVersion()
        {
            ClearResult(nameof(GetVersion));
            if (eversysApi.GetVersion(out var result))
                results[nameof(GetVersion)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetVersion)] = "<Error>";
        }
        void GetStatus()
        {
            ClearResult(nameof(GetStatus));
            if (eversysApi.GetStatus(out var result))
                results[nameof(GetStatus)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetStatus)] = "<Error>";
        }
        /// <summary>
        /// Parses the edited DoProduct_product text into an ApiProductParameter before sending it.
        /// Text that is not valid JSON makes DeserializeObject throw, and the DoProduct entry then
        /// stays cleared.
        /// </summary>
        void DoProduct()
        {
            ClearResult(nameof(DoProduct));
            var objApiProductParameter = JsonConvert.DeserializeObject<ApiProductParameter>(DoProduct_product);
            results[nameof(DoProduct)] = eversysApi.DoProduct(DoProduct_side, objApiProductParameter).ToString();
        }

        /// <summary>
        /// Sends a fixed water-only recipe with no milk, foam or beans, taking its water quantity
        /// from WaterQnty_ (30 by default) and a hot-water quantity of 200. The result goes into
        /// the DoProduct entry, so it replaces whatever DoProduct last showed there.
        /// </summary>
        void DoProduct_WaterTest()
        {
            var objApiProductParameter = new ApiProductParameter
            {
                Version = ApiProductParameter.Version_t.V1_6_15,
                ProductType = ProductType_t.WATER_08,
                ProductProcess = ProductProcess_t.ProductOnly_02,
                WaterQnty = WaterQnty_,
                HotWaterQnty = 200,
                AmericanoSequence = AmericanoSequence_t.NOT_USED,
                BeanHopper = BeanHopper_t.NOT_USED_255,
                CakeThickness = 0,
                PowderPress = 0,
                PrebrewTime = 0,
                RelaxTime = 0,
                PressAfter = 0,
                BypassQnty = 0,
                MilkSort = MilkSort_t.NOT_USED,
                MilkQnty = 0,
                MilkTemp = MilkTemp_t.NOT_USED,
                MilkPercent = 0,
                ProductSequence = ProductSequence_t.NOT_USED,
                MilkSequence = MilkSequence_t.NOT_USED,
                MilkDelayTime = 5,
                LatteMacchTime = 0,
                FoamSequence = FoamSequence_t.No_foam_function,
                MilkOutput = MilkOutput_t.LeftSide,
                SteamTime = 1,
                SteamTemp = 30,
                AirStopTemp = 0,
                AirQuantity = 0,
                PumpSpeedMilk = 100,
                PumpSpeedFoam = 100,
                EverfoamMode = EverfoamMode_t.PROGRESSIVE_02
            };
            // Serialized without jsonSettings, so enums are written as numbers. Reading the text
            // back means the object sent is built from JSON text, as in DoProduct.
            var json = JsonConvert.SerializeObject(objApiProductParameter, Newtonsoft.Json.Formatting.Indented);

            var objApiProductParameter2 = JsonConvert.DeserializeObject<ApiProductParameter>(json);

            results[nameof(DoProduct)] = eversysApi.DoProduct(DoProduct_side, objApiProductParameter2).ToString();

        }

        /// <summary>
        /// The stored text is the ToString of the service's return value, not JSON; DoStop and
        /// StartCleaning do the same.
        /// </summary>
        void DoRinse()
        {
            ClearResult(nameof(DoRinse));
            results[nameof(DoRinse)] = eversysApi.DoRinse(DoRinse_side).ToString();
        }
        void DoStop()
        {
            ClearResult(nameof(DoStop));
            results[nameof(DoStop)] = eversysApi.DoStop(DoStop_process).ToString();
        }
        void StartCleaning()
        {
            ClearResult(nameof(StartCleaning));
            results[nameof(StartCleaning)] = eversysApi.StartCleaning().ToString();
        }
        void GetRequests()
        {
            ClearResult(nameof(GetRequests));
            if (eversysApi.GetRequests(out var result))
                results[nameof(GetRequests)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetRequests)] = "<Error>";
        }

        /// <summary>
        /// Parameters come from DoMilkOutletRinse_param text, so invalid JSON throws before the
        /// service is called.
        /// </summary>
        void DoMilkOutletRinse()
        {
            ClearResult(nameof(DoMilkOutletRinse));
            var objApiMilkOutletRinse = JsonConvert.DeserializeObject<ApiMilkOutletRinse>(DoMilkOutletRinse_param);
            results[nameof(DoMilkOutletRinse)] = eversysApi.DoMilkOutletRinse(DoMilkOutletRinse_side, objApiMilkOutletRinse).ToString();
        }
        /// <summary>
        /// Seeded from a default ApiMilkOutletRinse, so the editable text starts with every
        /// serialized property at its default value.
        /// </summary>
        private string DoMilkOutletRinse_param = JsonConvert.SerializeObject(new EversysApi.DataObject.ApiMilkOutletRinse(), Newtonsoft.Json.Formatting.Indented);

        /// <summary>
        /// Same flow as DoMilkOutletRinse, using the screen-rinse parameter text and side.
        /// </summary>
        void DoScreenRinse()
        {
            ClearResult(nameof(DoScreenRinse));
            var objApiScreenRinse = JsonConvert.DeserializeObject<ApiScreenRinse>(DoScreenRinse_param);
            results[nameof(DoScreenRinse)] = eversysApi.DoScreenRinse(DoScreenRinse_side, objApiScreenRinse).ToString();
        }
        /// <summary>
        /// Seeded from a default ApiScreenRinse in the same way as the milk outlet rinse text.
        /// </summary>
        private string DoScreenRinse_param = JsonConvert.SerializeObject(new EversysApi.DataObject.ApiScreenRinse(), Newtonsoft.Json.Formatting.Indented);

        void GetInfoMessages()
        {
            ClearResult(nameof(GetInfoMessages));
            if (eversysApi.GetInfoMessages(out var result))
                results[nameof(GetInfoMessages)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetInfoMessages)] = "<Error>";
        }
        void DoDisplayAction()
        {
            ClearResult(nameof(DoDisplayAction));
            results[nameof(DoDisplayAction)] = eversysApi.DoDisplayAction(DoDisplayAction_action).ToString();
        }
        void GetProductDump()
        {
            ClearResult(nameof(GetProductDump));
            if (eversysApi.GetProductDump(out var result))
                results[nameof(GetProductDump)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetProductDump)] = "<Error>";
        }
        void GetSensorValues()
        {
            ClearResult(nameof(GetSensorValues));
            if (eversysApi.GetSensorValues(out var result))
                results[nameof(GetSensorValues)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetSensorValues)] = "<Error>";
        }
        /// <summary>
        /// Passes both the selected side and the selected bean hopper to the calibration call.
        /// </summary>
        void DoEtcCalibration()
        {
            ClearResult(nameof(DoEtcCalibration));
            results[nameof(DoEtcCalibration)] = eversysApi.DoEtcCalibration(DoEtcCalibration_side, DoEtcCalibration_beanHopper).ToString();

        }
        void DoProductOfDisplay()
        {
            ClearResult(nameof(DoProductOfDisplay));
            results[nameof(DoProductOfDisplay)] = eversysApi.DoProductOfDisplay(DoProductOfDisplay_side, DoProductOfDisplay_productId).ToString();
        }
        /// <summary>
        /// Unlike the other getters, this call takes inputs as well: the selected side and the
        /// product id, which defaults to 0.
        /// </summary>
        void GetProductParameters()
        {
            ClearResult(nameof(GetProductParameters));
            if (eversysApi.GetProductParameters(out var result, GetProductParameters_side, GetProductParameters_productId))
                results[nameof(GetProductParameters)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetProductParameters)] = "<Error>";

        }
        void GetMachineCounters()
        {
            ClearResult(nameof(GetMachineCounters));
            if (eversysApi.GetMachineCounters(out var result))
                results[nameof(GetMachineCounters)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetMachineCounters)] = "<Error>";
        }
        void ShowBlockedScreen()
        {
            ClearResult(nameof(ShowBlockedScreen));
            results[nameof(ShowBlockedScreen)] = eversysApi.ShowBlockedScreen(ShowBlockedScreen_pictureName).ToString();
        }
        void HideBlockedScreen()
        {
            ClearResult(nameof(HideBlockedScreen));
            results[nameof(HideBlockedScreen)] = eversysApi.HideBlockedScreen().ToString();
        }
        /// <summary>
        /// The output is stored with its own ToString rather than as JSON.
        /// </summary>
        void GetBlockedScreenState()
        {
            ClearResult(nameof(GetBlockedScreenState));

            if (eversysApi.GetBlockedScreenState(out var result))
                results[nameof(GetBlockedScreenState)] = result.ToString();
            else
                results[nameof(GetBlockedScreenState)] = "<Error>";
        }
        /// <summary>
        /// Builds the screen in code: the background image plus a 200 by 200 QR code at position
        /// 0,0 with fixed content. Only the side comes from the page fields.
        /// </summary>
        void ShowCustomFullScreen()
        {
            ClearResult(nameof(ShowCustomFullScreen));

            var objApiCustomScreen = new EversysApi.DataObject.ApiCustomScreen();
            objApiCustomScreen.AddBackGroundImage("ld_menuMain.jpg");
            objApiCustomScreen.AddQrCode(new Common.Utils.TlvQrCode { content = "123456789", posX = 0, posY = 0, width = 200, height = 200 });
            results[nameof(ShowCustomFullScreen)] = eversysApi.ShowCustomFullScreen(ShowCustomFullScreen_side, objApiCustomScreen).ToString();
        }

        /// <summary>
        /// Builds a screen with only a background image, then sends it for the selected side.
        /// </summary>
        void ShowCustomScreen()
        {
            ClearResult(nameof(ShowCustomScreen));
            var objApiCustomScreen = new EversysApi.DataObject.ApiCustomScreen();
            objApiCustomScreen.AddBackGroundImage("logo_image01.jpg");
            results[nameof(ShowCustomScreen)] = eversysApi.ShowCustomScreen(ShowCustomScreen_side, objApiCustomScreen).ToString();
        }
        void HideCustomScreen()
        {
            ClearResult(nameof(HideCustomScreen));
            results[nameof(HideCustomScreen)] = eversysApi.HideCustomScreen(HideCustomScreen_side).ToString();
        }
        /// <summary>
        /// Calls GetCustomScreenState2 but files the output under the GetCustomScreenState key,
        /// which is where the page looks it up.
        /// </summary>
        void GetCustomScreenState()
        {
            ClearResult(nameof(GetCustomScreenState));
            if (eversysApi.GetCustomScreenState2(out var result))
                results[nameof(GetCustomScreenState)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetCustomScreenState)] = "<Error>";
        }
        /// <summary>
        /// Side-only overload of DoSelectorProduct. DoSelectorProduct2 below calls the overload
        /// that also takes a parameter object.
        /// </summary>
        void DoSelectorProduct1()
        {
            ClearResult(nameof(DoSelectorProduct1));
            results[nameof(DoSelectorProduct1)] = eversysApi.DoSelectorProduct(DoSelectorProduct1_side).ToString();
        }
        /// <summary>
        /// Parses DoSelectorProduct2_param into an ApiDoSelectorProduct and sends it with the
        /// second side field.
        /// </summary>
        void DoSelectorProduct2()
        {
            ClearResult(nameof(DoSelectorProduct2));
            var objApiDoSelectorProduct = JsonConvert.DeserializeObject<ApiDoSelectorProduct>(DoSelectorProduct2_param);
            results[nameof(DoSelectorProduct2)] = eversysApi.DoSelectorProduct(DoSelectorProduct2_side, objApiDoSelectorProduct).ToString();
        }
        void GetSelectorProduct()
        {
            ClearResult(nameof(GetSelectorProduct));
            if (eversysApi.GetSelectorProduct(out var result, GetSelectorProduct_side))
                results[nameof(GetSelectorProduct)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetSelectorProduct)] = "<Error>";
        }
        void GetSerialNumbers()
        {
            ClearResult(nameof(GetSerialNumbers));
            if (eversysApi.GetSerialNumbers(out var result))
                results[nameof(GetSerialNumbers)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetSerialNumbers)] = "<Error>";
        }

        /// <summary>
        /// Parses the edited date-time text, sends it, and displays the object the service returns
        /// through its out parameter, not the input.
        /// </summary>
        void SetDateTime()
        {
            ClearResult(nameof(SetDateTime));
            var objApiDateTime = JsonConvert.DeserializeObject<ApiDateTime>(SetDateTime_datetime);
            if (eversysApi.SetDateTime(objApiDateTime, out var result))
                results[nameof(SetDateTime)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(SetDateTime)] = "<Error>";
        }
        /// <summary>
        /// Seeded from a default ApiDateTime, so the text starts with that object's default field
        /// values.
        /// </summary>
        private string SetDateTime_datetime = JsonConvert.SerializeObject(new EversysApi.DataObject.ApiDateTime(), Newtonsoft.Json.Formatting.Indented);

        void GetDateTime()
        {
            ClearResult(nameof(GetDateTime));
            if (eversysApi.GetDateTime(out var result))
                results[nameof(GetDateTime)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetDateTime)] = "<Error>";
        }
        void GetRinseDump()
        {
            ClearResult(nameof(GetRinseDump));
            if (eversysApi.GetRinseDump(out var result))
                results[nameof(GetRinseDump)] = JsonConvert.SerializeObject(result, Newtonsoft.Json.Formatting.Indented, jsonSettings);
            else
                results[nameof(GetRinseDump)] = "<Error>";
        }
        void DoSteamFlush()
        {
            ClearResult(nameof(DoSteamFlush));
            results[nameof(DoSteamFlush)] = eversysApi.DoSteamFlush(DoSteamFlush_side).ToString();
        }

        #endregion

        /// <summary>
        /// Static, so one settings object serves all page instances. It is used only when
        /// formatting output for display, not when parsing input text.
        /// </summary>
        private static JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new _ContractResolver()
        };
        /// <summary>
        /// Changes only how enum types are contracted; all other types keep DefaultContractResolver
        /// behaviour.
        /// </summary>
        class _ContractResolver : DefaultContractResolver
        {
            /// <summary>
            /// For enum types, attaches a StringEnumConverter to the contract, so a ProcSide_t
            /// value, for example, is written as its member name instead of its numeric value.
            /// </summary>
            protected override JsonContract CreateContract(Type objectType)
            {
                var result = base.CreateContract(objectType);
                if (objectType.IsEnum)
                    result.Converter = new StringEnumConverter();
                return result;
            }
            /// <summary>
            /// Returns the base property unchanged, so property names and inclusion follow the
            /// default resolver.
            /// </summary>
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                return property;
            }
        }
        #region Fields

        /// <summary>
        /// Seeded from a default ApiProductParameter, so the product editor starts with every
        /// serialized property at its default value.
        /// </summary>
        private string DoProduct_product = JsonConvert.SerializeObject(new ApiProductParameter(), Newtonsoft.Json.Formatting.Indented);
        /// <summary>
        /// Side selectors such as this one start at the enum's zero value until the page binds a
        /// choice.
        /// </summary>
        private EversysApi.Defines.ProcSide_t DoProduct_side;
        /// <summary>
        /// Water quantity used only by DoProduct_WaterTest. It starts at 30.
        /// </summary>
        private ushort WaterQnty_ = 30;
        private EversysApi.Defines.ProcSide_t DoRinse_side;
        private EversysApi.Defines.StopProcess_t DoStop_process;
        private EversysApi.Defines.ProcSide_t DoMilkOutletRinse_side;
        private EversysApi.Defines.ProcSide_t DoScreenRinse_side;
        private EversysApi.Defines.DisplayAction_t DoDisplayAction_action;
        private EversysApi.Defines.ProcSide_t DoEtcCalibration_side;
        private EversysApi.Defines.BeanHopper_t DoEtcCalibration_beanHopper;
        private EversysApi.Defines.ProcSide_t DoProductOfDisplay_side;
        /// <summary>
        /// Defaults to 0 until the page supplies a product id.
        /// </summary>
        private int DoProductOfDisplay_productId;
        private EversysApi.Defines.ProcSide_t GetProductParameters_side;
        private int GetProductParameters_productId;
        private string ShowBlockedScreen_pictureName;
        private EversysApi.Defines.ProcSide_t ShowCustomFullScreen_side;
        /// <summary>
        /// Seeded from a default ApiCustomScreen; ShowCustomFullScreen builds its own screen object
        /// rather than parsing this text.
        /// </summary>
        private string ShowCustomFullScreen_param = JsonConvert.SerializeObject(new ApiCustomScreen(), Newtonsoft.Json.Formatting.Indented);
        private EversysApi.Defines.ProcSide_t ShowCustomScreen_side;
        private string ShowCustomScreen_param = JsonConvert.SerializeObject(new ApiCustomScreen(), Newtonsoft.Json.Formatting.Indented);
        private EversysApi.Defines.ProcSide_t HideCustomScreen_side;
        private EversysApi.Defines.ProcSide_t DoSelectorProduct1_side;
        private EversysApi.Defines.ProcSide_t DoSelectorProduct2_side;
        /// <summary>
        /// Seeded from a default ApiDoSelectorProduct; DoSelectorProduct2 parses this text at call
        /// time.
        /// </summary>
        private string DoSelectorProduct2_param = JsonConvert.SerializeObject(new ApiDoSelectorProduct(), Newtonsoft.Json.Formatting.Indented);
        private EversysApi.Defines.ProcSide_t GetSelectorProduct_side;
        private EversysApi.Defines.ProcSide_t DoSteamFlush_side;

        #endregion
    }
}
