/*
 * Wraps a Sparx endpoint for the car tuning service and defines the record that server tuning
 * entries deserialize into. FetchCarTuningDB builds a parameter table holding the caller's hash,
 * and Fetch turns it into a GET request. RunSparxRequest then adds the API version, copies every
 * parameter into the request and services it. The response is reduced to its "result" table, or to
 * an empty table on failure. CarTuningAttributes maps short server tags onto named fields through
 * EB serialization attributes and can dump its values for debugging.
 */
using UnityEngine;
using System.Collections;
using System.Reflection;
using EB.Sparx;

public class CarTuningSparxAPI
{
	private EB.Sparx.EndPoint _endpointAPI;
	/// <summary>
	/// Added to every request as the "api" parameter by RunSparxRequest.
	/// </summary>
	private readonly int CAR_TUNING_SPARX_API_VERSION = 1;
	
	public CarTuningSparxAPI(EB.Sparx.EndPoint api)
	{
		_endpointAPI = api;
	}
	
	
	/// <summary>
	/// With a null callback the request is still sent, but its response is dropped. On failure the
	/// callback gets an empty Hashtable, so callers see a failure only as missing keys.
	/// </summary>
	public void FetchCarTuningDB(string tuningDataHash, EB.Action<Hashtable> callback = null)
	{
		Hashtable parameters = new Hashtable()
		{
			{"dbHash", tuningDataHash},
		};
		
		Fetch("/performance_upgrades/carTuningData", parameters, response =>
		{
			if(callback != null)
			{
				// A successful response without a "result" table also yields an empty Hashtable,
				// which is the same as the failure path minus the error log.
				if (response.sucessful)
				{
					callback(EB.Dot.Object("result", response.result, new Hashtable()));
				}
				else
				{
					Debug.LogError("No response from the server for carTuningData");
					callback(new Hashtable());
				}
			}
		});
	}
	
	/// <summary>
	/// Identical to Fetch except that the request comes from the endpoint's Post rather than its
	/// Get.
	/// </summary>
	private void Post(string query, Hashtable parameters, EB.Action<Response> callback = null)
	{
		EB.Sparx.Request request = _endpointAPI.Post(query);
		
		RunSparxRequest(request, parameters, response =>
		{
			if (callback != null)
			{
				callback(response);
			}
		});
	}
	
	private void Fetch(string query, Hashtable parameters, EB.Action<Response> callback = null)
	{
		EB.Sparx.Request request = _endpointAPI.Get(query);
		
		RunSparxRequest(request, parameters, response =>
		{
			if (callback != null)
			{
				callback(response);
			}
		});
	}
	
	/// <summary>
	/// Adds "api" to the caller's own table. Hashtable.Add throws ArgumentException if that key is
	/// already present, so a table must not already contain "api" and must not be passed in twice.
	/// </summary>
	private void RunSparxRequest(EB.Sparx.Request request, Hashtable parameters, EB.Action<Response> callback = null)
	{
		parameters.Add("api", CAR_TUNING_SPARX_API_VERSION);
		
		foreach(DictionaryEntry param in parameters)
		{
			// Keys are sent as their ToString form, and values are handed to AddData unchanged.
			request.AddData(param.Key.ToString(), param.Value);
		}
		
		_endpointAPI.Service(request, response =>
		{
			if (callback != null)
			{
				callback(response);
			}
		});
	}
	
	/// <summary>
	/// Each field's Tag names the key it is read from in one server tuning entry; for example, the
	/// "id" value fills carName.
	/// </summary>
	[EB.SerializableAttribute(Tag="tuningData")]
	public class CarTuningAttributes
	{
		[EB.SerializableAttribute(Tag="id")] 
		public string carName;
		
		[EB.SerializableAttribute(Tag="cpp")] 
		public string carPrefabPath;
		
		/// <summary>
		/// carClass, carBodyType and pi are integers, while the torque and speed limits that follow
		/// are floats, so server values must match these types to deserialize.
		/// </summary>
		[EB.SerializableAttribute(Tag="class")] 
		public int carClass;
		
		[EB.SerializableAttribute(Tag="dvu")] 
		public string defaultVisualUpgrade;
		
		[EB.SerializableAttribute(Tag="rvu")] 
		public string randomVisualUpgrades;
		
		[EB.SerializableAttribute(Tag="cty")] 
		public string carType;
		
		[EB.SerializableAttribute(Tag="mf")] 
		public string manufacturer;
		
		[EB.SerializableAttribute(Tag="cset")] 
		public string carSpecialEditionType;
		
		[EB.SerializableAttribute(Tag="cbt")] 
		public int carBodyType;
		
		[EB.SerializableAttribute(Tag="pi")]
		public int pi;
		
		[EB.SerializableAttribute(Tag="tq")] 
		public float maxTorque;
		
		[EB.SerializableAttribute(Tag="ms")] 
		public float maxSpeed;
		
		[EB.SerializableAttribute(Tag="fn")] 
		public string friendlyName;
		
		[EB.SerializableAttribute(Tag="lsp")] 
		public string logoSpritePath;
		
		[EB.SerializableAttribute(Tag="tbp")] 
		public string thumbnailBasePath;
		
		[EB.SerializableAttribute(Tag="et")] 
		public string engineType;
		
		[EB.SerializableAttribute(Tag="ih")] 
		public bool isHidden;
		
		[EB.SerializableAttribute(Tag="supgd")] 
		public int totalStageUpgrade;
		
		[EB.SerializableAttribute(Tag="tcc")] 
		public float totalCarCondition;
		
		[EB.SerializableAttribute(Tag="ct")] 
		public float conditionThreshold;
		
		[EB.SerializableAttribute(Tag="pr")] 
		public float performanceReduction;
		
		[EB.SerializableAttribute(Tag="trc")] 
		public int totalRepairCost;
		
		[EB.SerializableAttribute(Tag="rts")] 
		public float repairTime;
		
		[EB.SerializableAttribute(Tag="rsuc")] 
		public int repairSpeedUpCost;
		
		[EB.SerializableAttribute(Tag="slvgc")] 
		public int salvageCost;
		
		[EB.SerializableAttribute(Tag="at")] 
		public string aspirationType;
		
		[EB.SerializableAttribute(Tag="ev")] 
		public float engineVolume;
		
		[EB.SerializableAttribute(Tag="nt")] 
		public float nosTorque;
		
		[EB.SerializableAttribute(Tag="nd")] 
		public float nosDuration;
		
		[EB.SerializableAttribute(Tag="snt")] 
		public float superNosTorque;
		
		[EB.SerializableAttribute(Tag="snd")] 
		public float superNosDuration;
		
		[EB.SerializableAttribute(Tag="rdm")] 
		public float raceDamageMultiplier;
		
		[EB.SerializableAttribute(Tag="rs")] 
		public string redeemers;
		
		[EB.SerializableAttribute(Tag="sccm")] 
		public float softCurrencyCostMultiplier;
		
		[EB.SerializableAttribute(Tag="upcm")] 
		public float upgradePointsCostMultiplier;
		
		[EB.SerializableAttribute(Tag="cd")] 
		public float chaseDamage;
		
		[EB.SerializableAttribute(Tag="cof")] 
		public float coefficientOfFriction;
		
		[EB.SerializableAttribute(Tag="rz")] 
		public float redZone;
		
		[EB.SerializableAttribute(Tag="mrpm")] 
		public float maxRPM;
		
		[EB.SerializableAttribute(Tag="mdrpm")] 
		public float maxDisplayedRPM;
		
		[EB.SerializableAttribute(Tag="minrrpm")] 
		public float minRevRPM;
		
		[EB.SerializableAttribute(Tag="maxrrpm")] 
		public float maxRevRPM;
		
		/// <summary>
		/// Values such as the shift RPM, gear ratios, centre of mass and suspension settings are
		/// kept as raw strings; nothing in this class parses them.
		/// </summary>
		[EB.SerializableAttribute(Tag="psrpm")] 
		public string perfectShiftRPM;
		
		[EB.SerializableAttribute(Tag="flywd")] 
		public float flywheelDelay;
		
		[EB.SerializableAttribute(Tag="egr")] 
		public string engineGearRatio;
		
		[EB.SerializableAttribute(Tag="ngr")] 
		public string nosGearRatio;
		
		[EB.SerializableAttribute(Tag="rwd")] 
		public float rearWeightDistribution;
		
		[EB.SerializableAttribute(Tag="fa")] 
		public float frontalArea;
		
		[EB.SerializableAttribute(Tag="m")] 
		public float mass;
		
		[EB.SerializableAttribute(Tag="com")] 
		public string centerOfMass;
		
		[EB.SerializableAttribute(Tag="fcs")] 
		public string frontCarSuspension;
		
		[EB.SerializableAttribute(Tag="rcs")] 
		public string rearCarSuspension;
		
		[EB.SerializableAttribute(Tag="soff")] 
		public string suspensionOffset;
		
		[EB.SerializableAttribute(Tag="frd")] 
		public float frictionDrag;
		
		[EB.SerializableAttribute(Tag="bst")] 
		public float baseSkidTime;
		
		/// <summary>
		/// The tyre friction settings come in front, rear-forward and sideways sets. In each set
		/// the slip values are floats and the stiffness and curve values are strings.
		/// </summary>
		[EB.SerializableAttribute(Tag="fs")] 
		public string forwardStiffness;
		
		[EB.SerializableAttribute(Tag="fes")] 
		public float forwardExtrenumSlip;
		
		[EB.SerializableAttribute(Tag="fev")] 
		public string forwardExtrenumValue;
		
		[EB.SerializableAttribute(Tag="fas")] 
		public float forwardAsymptoteSlip;
		
		[EB.SerializableAttribute(Tag="fav")] 
		public string forwardAsymptoteValue;
		
		[EB.SerializableAttribute(Tag="rfs")] 
		public string rearForwardStiffness;
		
		[EB.SerializableAttribute(Tag="rfes")] 
		public float rearForwardExtrenumSlip;
		
		[EB.SerializableAttribute(Tag="rfev")] 
		public string rearForwardExtrenumValue;
		
		[EB.SerializableAttribute(Tag="rfas")] 
		public float rearForwardAsymptoteSlip;
		
		[EB.SerializableAttribute(Tag="rfav")] 
		public string rearForwardAsymptoteValue;
		
		[EB.SerializableAttribute(Tag="ss")] 
		public string sidewayStiffness;
		
		[EB.SerializableAttribute(Tag="ses")] 
		public float sidewayExtrenumSlip;
		
		[EB.SerializableAttribute(Tag="sev")] 
		public string sidewayExtrenumValue;
		
		[EB.SerializableAttribute(Tag="sas")] 
		public float sidewayAsymptoteSlip;
		
		[EB.SerializableAttribute(Tag="sav")] 
		public string sidewayAsymptoteValue;
		
		[EB.SerializableAttribute(Tag="kp")] 
		public string kpValues;
		
		[EB.SerializableAttribute(Tag="kd")] 
		public string kdValues;
		
		[EB.SerializableAttribute(Tag="pidst")] 
		public string pidSpeedThreshold;
		
		[EB.SerializableAttribute(Tag="ncvu")] 
		public string nonCustomizableVUpgrades;
		
		[EB.SerializableAttribute(Tag="ncvuh")] 
		public string nonCustomizableVUpgradeHashes;
		
		
		/// <summary>
		/// The out argument of EB.Serialization.Deserialize replaces the instance created above. On
		/// failure the method logs an error and returns null, not a partly filled object.
		/// </summary>
		public static CarTuningAttributes DeserializeData(object data)
		{
			CarTuningAttributes tuningAttribute = new CarTuningAttributes();
			if (EB.Serialization.Deserialize(data, out tuningAttribute))
			{
				return tuningAttribute;
			}
			Debug.LogError("There was a problem deserializing carTuning data");
			return null;
		}
		
		public void DebugPrintValues()
		{
			// Reads every public instance field by reflection. GetFields does not guarantee
			// declaration order, so the printed order may differ from the source order.
			FieldInfo[] fieldInfo = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
			string debugOutput = string.Empty;
			
			foreach(FieldInfo info in fieldInfo)
			{
				// Null string fields print as nothing after the colon, because concatenating null
				// yields an empty string.
				debugOutput += info.Name + ": " + info.GetValue(this) + "\n";
			}
			debugOutput += "-----------------------------------\n-----------------------------------\n";
			
			Debug.Log("CarTuningAttribute Values \n" + debugOutput);
		}
	}	
}
