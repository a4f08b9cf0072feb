/*
 * Drives one native model session through DllImport_NativeMethods: a constructor either loads the
 * model file and owns the handle or adopts an open one. Setters then push input values, and
 * compute, default, status, choice and availability calls read results back. Failures reported by
 * native return codes are written into the shared vpmsError; the Direct methods throw them as
 * VpmsModelException, while Compute, ComputeCore, ComputeVpms and the one-argument ChoiceDirect
 * swallow them. The linked IModelParameters maps between public names and model names, for lookups
 * and for the error's control ids.
 */
using System;
using System.Globalization;
using System.Text;

using Rentador.Types;

namespace Rentador.Vpms
{
	public class ModelHandler : IDisposable
	{
        /// <summary>
        /// Each native call gets buffers allocated with this capacity, and their Capacity is passed
        /// along as the size the native side may fill.
        /// </summary>
        private const int bufferSize = 8150;
		protected IModelParameters modelParameters = null;
		protected VpmsError vpmsError;
		protected string lastMessage = string.Empty;
		/// <summary>
		/// Native session handle; the loading constructor treats zero or below as a failed open.
		/// </summary>
		private int handler = 0;
		/// <summary>
		/// When true, every successful SetAttributeDirect runs CheckAttribute on the value just
		/// set.
		/// </summary>
		private bool checkAttributeImmediately = false;
		/// <summary>
		/// Set only after the loading constructor has opened the session and InitializeModel
		/// succeeded. Dispose closes the handle only while this is true and then clears it, so a
		/// second Dispose does not close it again.
		/// </summary>
		private bool ownsSession = false;

		public ModelHandler(IModelParameters modelParameters)
		{
			// Assigning through the property links the parameters back to this handler, so
			// InitializeModel later runs with a ModelHandler whose Handler is already set.
			this.ModelParameters = modelParameters;
			this.vpmsError = VpmsError.Empty;
            handler = 0;

			if (!modelParameters.HasModelFile())
			{
                throw new VpmsException(string.Format("{0} {1}", Resources.ModelFileNotFoundError, modelParameters.ModelFileName));
			}

            handler = DllImport_NativeMethods.LoadSession(modelParameters.ModelFileName);

			if (handler <= 0)
			{
                throw new VpmsException(string.Format(Resources.ModelFileOpenError, modelParameters.ModelFileName));
			}

            // ownsSession is still false here, so Dispose would not close the handle; a failing
            // InitializeModel must close it here before the exception moves on.
            try
            {
                modelParameters.InitializeModel();
            }
            catch
            {
                DllImport_NativeMethods.CloseSession(handler);
                throw;
            }
            ownsSession = true;
		}

        /// <summary>
        /// Adopts an already open session handle instead of loading the model file, so the handle
        /// is not checked here, and Dispose leaves it open for its owner.
        /// </summary>
        public ModelHandler(int modelHandle, IModelParameters modelParameters)
		{
			this.ModelParameters = modelParameters;
            this.vpmsError = VpmsError.Empty;
            this.handler = modelHandle;

            modelParameters.InitializeModel();
		}

		/// <summary>
		/// Detaches and disposes the parameters, and closes the native session when this handler
		/// opened it.
		/// </summary>
		public void Dispose()
		{
			if (ownsSession)
			{
				ownsSession = false;
				DllImport_NativeMethods.CloseSession(handler);
			}
			// Going through the setter detaches and disposes the parameters; with the adopting
			// constructor this is all Dispose does.
			ModelParameters = null;
		}

		#region public properties
		public IModelParameters ModelParameters
		{
			get
			{
				return this.modelParameters;
			}
			set
			{
                // The previous parameters lose their back reference and are disposed before the
                // new value is stored.
                if (this.modelParameters != null)
                {
                    this.modelParameters.ModelHandler = null;
                    this.modelParameters.Dispose();
                }

                modelParameters = value;

                if (this.modelParameters != null)
                {
                    this.modelParameters.ModelHandler = this;
                }
			}
		}

		public VpmsError ModelError
		{
			get
			{
				return this.vpmsError;
			}
		}

		public string LastMessage
		{
			get
			{
				return this.lastMessage;
			}
		}

		public int Handler
		{
            get 
            {
                return handler;
            }
		}

		public bool CheckAttributeImmediately
		{
			get
			{
				return this.checkAttributeImmediately;
			}
			set
			{
				this.checkAttributeImmediately = value;
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Fills the error's control ids with false passed as throwException. The referenced id
		/// falls back to the raw model name when no public name comes back, so a message name is
		/// never lost.
		/// </summary>
		private void GetControlIds(string vpmsName, string refVpmsName)
		{
            vpmsError.SourceControlId = modelParameters.GetPublicName(vpmsName, false);

			if (!string.IsNullOrEmpty(refVpmsName))
			{
                vpmsError.RefControlId = modelParameters.GetPublicName(refVpmsName, false);

                if (string.IsNullOrEmpty(vpmsError.RefControlId))
                {
                    vpmsError.RefControlId = refVpmsName;
				}
			}
		}

		public void ClearError()
		{
			this.vpmsError.Clear();
		}

		protected void SetAttributeCore(ModelProperty modelProperty, string value)
		{
			try
            {
                SetAttributeDirect(modelProperty.VpmsName, modelProperty.VpmsNameBase, value);
                // Initialized goes back to null after a value set this way, whereas SetDefault
                // marks it true after writing a computed default.
                modelProperty.Initialized = null;
			}
			catch (ModelPropertyException e)
			{
                throw new VpmsException(e.ToString(), e);
			}
		}

		public void SetAttribute(ModelProperty modelProperty, Nullable<int> value)
		{
            // A null value is sent by SetAttributeDirect as an empty string, the same as
            // SetAttribute(property, string.Empty).
            SetAttributeCore(modelProperty, value == null ? null : value.ToString());
		}

		public void SetAttribute(ModelProperty modelProperty, Nullable<byte> value)
		{
            SetAttributeCore(modelProperty, value == null ? null : value.ToString());
		}

		public void SetAttribute(ModelProperty modelProperty, Nullable<float> value)
		{
            // The engine reads "." as decimal point, whatever the current culture.
            SetAttributeCore(modelProperty, value == null ? null : value.Value.ToString(CultureInfo.InvariantCulture));
		}

		public void SetAttribute(ModelProperty modelProperty, Nullable<bool> value)
		{
            // true is sent as "1", false as "0" and null as an empty string.
            SetAttributeCore(modelProperty, value.HasValue ? value.Value ? "1" : "0" : string.Empty);
        }

        public void SetAttribute(ModelProperty modelProperty, string value)
        {
            SetAttributeCore(modelProperty, value);
        }

		public void SetAttribute(string modelPropertyName, string value)
		{
            // The argument is looked up as a public name; the Direct methods take model names
            // instead.
            ModelProperty modelProperty = modelParameters.GetModelProperty(modelPropertyName);
			SetAttributeCore(modelProperty, value);
		}

		public void SetAttributeDirect(string vpmsName, string value)
        {
            string vpmsNameBase, listName;
            ModelProperty.SliceKey(vpmsName, out vpmsNameBase, out listName);

            SetAttributeDirect(vpmsName, vpmsNameBase, value);
        }

        public void SetAttributeDirect(string vpmsName, string vpmsNameBase, string value)
        {
            // Native failure does not throw here. Only a return of 1 counts as success; any other
            // code is left in vpmsError as a SetValue error, for the caller to read through
            // ModelError.
            int returnValue = DllImport_NativeMethods.SetAttribute(handler, vpmsName, value ?? string.Empty);

			switch (returnValue)
			{
				case 1:
                    vpmsError.Clear();

                    // A failed check keeps the value set but records a SetValue error whose
                    // message is the check's lastMessage; InputOnly | Compute, value 3, is the
                    // property type passed for the source id lookup.
                    if (this.checkAttributeImmediately && !CheckAttribute(vpmsName, vpmsNameBase))
                    {
						this.vpmsError.Code = (int)VpmsErrorCode.SetValue;
						this.vpmsError.Message = this.lastMessage;
                        vpmsError.SourceControlId = modelParameters.GetPublicName(vpmsName, PropertyType.InputOnly | PropertyType.Compute, false);
                    }
					break;
				default:
					this.vpmsError.Code = (int)VpmsErrorCode.SetValue;
					this.vpmsError.Message = string.Format(Resources.SetValueError, vpmsName, value);
                    vpmsError.SourceControlId = modelParameters.GetPublicName(vpmsName, PropertyType.InputOnly | PropertyType.Compute, false);
					break;
			}
		}

        /// <summary>
        /// Evaluates "&lt;name&gt;.Check_own" first and then the attribute itself. Only two errors
        /// end the check with false: a Compute error whose message does not start with "compute:",
        /// or an UndefinedModelValue error with a message other than the standard one. Any other
        /// VpmsModelException is ignored and the next step runs. When both steps pass, the error is
        /// cleared and true is returned.
        /// </summary>
        public bool CheckAttribute(string vpmsName, string vpmsNameBase)
		{
            this.lastMessage = string.Empty;

			try
			{
                ComputeDirect(vpmsName + ".Check_own");
			}
            catch (VpmsModelException vpmsex)
            {
                if (
                    vpmsex.Details.Code == (int)VpmsErrorCode.Compute && !vpmsex.Details.Message.StartsWith("compute:")
                    || vpmsex.Details.Code == (int)VpmsErrorCode.UndefinedModelValue && !vpmsex.Details.Message.Equals(Resources.UndefinedModelValue)
                   )
                {
                    this.lastMessage = vpmsex.Details.Message;
                    // A matching error with an empty message still returns true, since the result
                    // rests only on whether a message was kept.
                    return string.IsNullOrEmpty(lastMessage);
				}
			}

            this.lastMessage = string.Empty;
            try
			{
                ComputeDirect(vpmsName);
            }
			catch (VpmsModelException vpmsex)
			{
                if (
                    vpmsex.Details.Code == (int)VpmsErrorCode.Compute && !vpmsex.Details.Message.StartsWith("compute:")
                    || vpmsex.Details.Code == (int)VpmsErrorCode.UndefinedModelValue && !vpmsex.Details.Message.Equals(Resources.UndefinedModelValue)
                   )
                {
                    this.lastMessage = vpmsex.Details.Message;
                    return string.IsNullOrEmpty(lastMessage);
				}
			}

			this.lastMessage = string.Empty;
			this.ClearError();
			return true;
		}
		
		public bool SetDefault(string modelPropertyName)
		{
            ModelProperty modelProperty = modelParameters.GetModelProperty(modelPropertyName);
			return SetDefault(modelProperty);
		}

		public bool SetDefault(ModelProperty modelProperty)
		{
			string defaultValue = null;
			return SetDefault(modelProperty, ref defaultValue);
		}

		/// <summary>
		/// Checks readiness for the Default dependency first. If that check throws and RefControlId
		/// names this property itself, readiness stays true and the default is still tried; any
		/// other referenced property raises GetMissingAttributesException. A computed default is
		/// written, returned through defaultValue and marks the property Initialized. An
		/// UndefinedModelValue failure yields false, and other model errors propagate.
		/// </summary>
		public bool SetDefault(ModelProperty modelProperty, ref string defaultValue)
		{
			bool isSetDefault = false;

            bool isReadyToCompute = true;

			try
			{
                isReadyToCompute = modelParameters.IsReadyToCompute(modelProperty, DependType.Default);
			}
			catch (VpmsModelException exc)
			{
				if (exc.Details.RefControlId != modelProperty.Name)
				{
					throw new GetMissingAttributesException( "Az f_GetMissingAttributes lekérdezésekor hiba keletkezett!" );
				}
			}

			if (isReadyToCompute)
			{
				try
				{
					defaultValue = GetDefaultDirect(modelProperty.VpmsName);
					if (defaultValue != null)
					{
                        SetAttributeDirect(modelProperty.VpmsName, modelProperty.VpmsNameBase, defaultValue);
						isSetDefault = true;
                        modelProperty.Initialized = true;
					}
				}
				catch (VpmsModelException exc)
				{
					if (exc.Details.Code != (int)VpmsErrorCode.UndefinedModelValue)
					{
						throw exc;
					}
				}
			}

			return isSetDefault;
		}

		/// <summary>
		/// Unlike SetDefault, this does no readiness check, and compute errors propagate from
		/// GetDefaultDirect.
		/// </summary>
		public void SetDefaultDirect(string vpmsName)
		{
            string value = GetDefaultDirect(vpmsName);

			if (value != null)
			{
				SetAttributeDirect(vpmsName, value);
			}
		}

		public string GetDefault(string modelPropertyName)
		{
            ModelProperty modelProperty = modelParameters.GetModelProperty(modelPropertyName);
			return GetDefault(modelProperty);
		}

		public string GetDefault(ModelProperty modelProperty)
		{
			string defaultValue = null;

			// ModelPropertyException is rewrapped as VpmsException; every other failure is
			// swallowed and yields null.
			try
			{
                defaultValue = GetDefaultDirect(modelProperty.VpmsName);
			}
			catch (ModelPropertyException e)
			{
                throw new VpmsException(e.ToString(), e);
			}
            catch
            {
            }

			return defaultValue;
		}

		public string GetDefaultDirect(string vpmsName)
		{
			// A default is computed as the attribute's ".default" sub-name, so "X" is read as
			// "X.default"; state below uses ".status" the same way.
			return ComputeDirect(vpmsName + ".default");
		}

		public string GetState(ModelProperty modelProperty)
		{
            return ComputeDirect(modelProperty.VpmsName + ".status");
		}

		/// <summary>
		/// Return code 0 is success and keeps the engine's message in lastMessage. -1 and 1 fill
		/// vpmsError, map the control ids and throw VpmsModelException.
		/// </summary>
		public string ComputeDirect(string vpmsName)
		{
            StringBuilder result = new StringBuilder(bufferSize);
            StringBuilder message = new StringBuilder(bufferSize);
            StringBuilder vpmsMessageName = new StringBuilder(bufferSize);
			int returnValue = DllImport_NativeMethods.Compute(handler, vpmsName, 
                result, result.Capacity, message, message.Capacity, vpmsMessageName, vpmsMessageName.Capacity);
            
            switch (returnValue)
			{
				case 0:
					{
						this.vpmsError.Clear();
						this.lastMessage = message.ToString();
					}
					return result.ToString();

				case -1:
                    // A -1 without a message falls back to the attribute's default instead of
                    // failing when it is reported for the requested name itself or for another
                    // index of the same list. Requesting "X[2]" with message name "X[0]" compares
                    // "X" with "X" and returns the default of "X[2]".
                    if (message.Length == 0)
                        {
                        string msgName = vpmsMessageName.ToString();

                        // Do not use ModelProperty.SliceKey!!!
                        int ixBaseVpmsName = vpmsName.IndexOf("[");
                        int ixMsgName = msgName.IndexOf("[");

                        if (vpmsName == msgName || (0 <= ixBaseVpmsName && 0 <= ixMsgName && vpmsName.Substring(0, ixBaseVpmsName) == msgName.Substring(0, ixMsgName)))
                        {
                            return GetDefaultDirect(vpmsName);
                        }
                    }

					this.vpmsError.Code = (int)VpmsErrorCode.Compute;
					this.vpmsError.Message = string.Format(Resources.ComputeError, message.ToString());
					break;

				case 1:
                    string vpmsMessageNameStr = vpmsMessageName.ToString();

                    // Code 1 without a message name is an ordinary compute error. With one it
                    // becomes UndefinedModelValue, using the standard message when the engine gave
                    // none.
                    if (vpmsMessageNameStr.Length == 0)
                    {
						this.vpmsError.Code = (int)VpmsErrorCode.Compute;
						this.vpmsError.Message = message.ToString();
					}
					else
                    { 
                        // a sikeres értéképzéshez minden paraméter szükséges volt
						this.vpmsError.Code = (int)VpmsErrorCode.UndefinedModelValue;
                        this.vpmsError.Message = message.Length == 0 ? Resources.UndefinedModelValue : message.ToString();
					}
					break;
			}

			// Mapping the control ids must not hide the model error, so its own exceptions are
			// dropped before the throw.
			try
			{
                GetControlIds(vpmsName, vpmsMessageName.ToString());
			}
			catch { }

			throw new VpmsModelException(this, this.vpmsError);
		}

        // WOE (WithOutException)
        public string ComputeDirectWOE(string vpmsName)
        {
            // Makes the same native call as ComputeDirect, but a failure returns null instead of
            // throwing, and -1 never falls back to the default. The error is still left in
            // vpmsError. Any exception from GetControlIds propagates here.
            StringBuilder result = new StringBuilder(bufferSize);
            StringBuilder message = new StringBuilder(bufferSize);
            StringBuilder vpmsMessageName = new StringBuilder(bufferSize);
            int returnValue = DllImport_NativeMethods.Compute(handler, vpmsName, 
                result, result.Capacity, message, message.Capacity, vpmsMessageName, vpmsMessageName.Capacity);
            switch (returnValue)
            {
                case 0:
                    vpmsError.Clear();
                    lastMessage = message.ToString();
					return result.ToString();

                case -1:
                    vpmsError.Code = (int)VpmsErrorCode.Compute;
                    vpmsError.Message = string.Format(Resources.ComputeError, message.ToString());
					break;

                case 1:
                    // As in ComputeDirect: a missing input names it, a failed rule does not.
                    vpmsError.Code = vpmsMessageName.Length == 0 ? (int)VpmsErrorCode.Compute : (int)VpmsErrorCode.UndefinedModelValue;
                    vpmsError.Message = message.ToString();
					break;
			}

            GetControlIds(vpmsName, vpmsMessageName.ToString());

            return returnValue == 0 ? result.ToString() : null;
        }

        protected string ComputeCore(ModelProperty modelProperty)
		{
			// Both exception types are swallowed and an empty string is returned, so an empty
			// result can only be told from a failure by reading ModelError.
			string value = string.Empty;

			try
			{
                value = ComputeDirect(modelProperty.VpmsName);
			}
			catch (ModelPropertyException) { } //--> return value = string.Empty;
            catch (VpmsModelException) { } //--> return value = string.Empty;

			return value;
		}

		public string Compute(ModelProperty modelProperty)
		{
			return ComputeCore(modelProperty);
		}

		public void Compute(ref string result, ModelProperty modelProperty)
		{
			result = ComputeCore(modelProperty);
		}

		public void Compute(ref int result, ModelProperty modelProperty)
		{
			// A failed compute gives an empty string, which Convert.ToInt32 rejects with
			// FormatException.
			result = System.Convert.ToInt32(ComputeCore(modelProperty));
		}

		public void Compute(ref float result, ModelProperty modelProperty)
		{
			// The engine's "." is swapped for the current culture's decimal separator before
			// parsing with that culture. Under a culture using ",", "12.5" becomes "12,5" and
			// parses to 12.5. An empty result from a failed compute throws FormatException.
			result = float.Parse(ComputeCore(modelProperty).Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
		}

		public string Compute(string modelPropertyName)
		{
            ModelProperty modelProperty = modelParameters.GetModelProperty(modelPropertyName);
			return ComputeCore(modelProperty);
		}

        public string ComputeVpms(string VpmsName)
		{
			string value = string.Empty;

			try
			{
                value = ComputeDirect(VpmsName);
			}
			catch (ModelPropertyException) { } //--> return value = string.Empty;
            catch (VpmsModelException) { } //--> return value = string.Empty;

			return value;
		}

		public ChoiceItemList ChoiceDirect(string vpmsName)
		{
			// Unlike the two-argument overload, a failure here returns null rather than throwing.
			ChoiceItemList choiceItemList = null;

			try
			{
				choiceItemList = ChoiceDirect(string.Empty, vpmsName);
			}
			catch (ModelPropertyException) { } //--> return choiceItemList;
            catch (VpmsModelException) { } //--> return choiceItemList;

			return choiceItemList;
		}

		/// <summary>
		/// Reads choice items one per native call. Return 1 delivers an item: empty keys are
		/// skipped, and the key equal to the computed default becomes DefaultKey. Return 0 with an
		/// empty value ends the list; return 0 with text in value is an error carrying that text.
		/// Return -1 is an UndefinedModelValue error, with the value text as message when no
		/// message name came back.
		/// </summary>
		public ChoiceItemList ChoiceDirect(string context, string vpmsName)
		{
            ChoiceItemList choiceItemList = ChoiceItemList.Empty;
			string choiceDefaultValue = string.Empty;

			try
			{
				// A default that cannot be computed leaves choiceDefaultValue empty, and since
				// empty keys are skipped, no item becomes DefaultKey.
				choiceDefaultValue = GetDefaultDirect(vpmsName);
			}
			catch //!!! Nem hibakezelt lekérdezés!!! (GetDefaultDirect)
			{ }

            int returnValue = 1;

            StringBuilder key = new StringBuilder(bufferSize);
            StringBuilder value = new StringBuilder(bufferSize);
            StringBuilder vpmsMessageName = new StringBuilder(bufferSize);

            while (returnValue == 1)
			{
                returnValue = DllImport_NativeMethods.Choice(handler, context, vpmsName, 
                    key, key.Capacity, value, value.Capacity, vpmsMessageName, vpmsMessageName.Capacity);

				switch (returnValue)
				{
					case 0:
						{
							this.vpmsError.Clear();

							if (value.Length == 0)
                            {
                                // continue goes back to the loop test with returnValue 0, which
                                // ends the loop; this is the only way to reach the return.
                                continue;
                            }

                            vpmsError.Code = (int)VpmsErrorCode.UndefinedError;
                            vpmsError.Message = value.ToString();
						}
						break;

					case 1:
                        string itemKey = key.ToString();

                        if (itemKey.Length > 0)
                        {
                            choiceItemList.Add(new ChoiceItem(key.ToString(), value.ToString()));

                            if (itemKey.Equals(choiceDefaultValue))
                            {
                                choiceItemList.DefaultKey = choiceDefaultValue;
                            }
                        }
						continue;

					case -1:
						this.vpmsError.Code = (int)VpmsErrorCode.UndefinedModelValue;
                        string msg = vpmsMessageName.ToString();
                        vpmsError.Message = msg.Length == 0 ? value.ToString() : Resources.UndefinedModelValue;
						break;
				}

                // Every path that gets here throws, after the control ids are filled from the
                // returned message name.
                GetControlIds(vpmsName, vpmsMessageName.ToString());

				throw new VpmsModelException(this, this.vpmsError);
			}

			return choiceItemList;
		}

		protected ChoiceItemList ChoiceCore(string context, ModelProperty modelProperty)
		{
			// Only ModelPropertyException is rewrapped; VpmsModelException from ChoiceDirect
			// passes through to the caller.
			ChoiceItemList choiceItemList = null;

			try
			{
                choiceItemList = ChoiceDirect(context, modelProperty.VpmsName);
			}
			catch (ModelPropertyException e)
			{
                 throw new VpmsException(e.ToString(), e);
			}

			return choiceItemList;
		}

		public ChoiceItemList Choice(string modelPropertyName)
		{
            // The lookup is narrowed with PropertyType.Choice, whose value is 5.
            ModelProperty modelProperty = modelParameters.GetModelProperty(modelPropertyName, PropertyType.Choice);
			return ChoiceCore(string.Empty, modelProperty);
		}

		public ChoiceItemList Choice(ModelProperty modelProperty)
		{
			return ChoiceCore(string.Empty, modelProperty);
		}

		public bool IsRelevantAttributes(string publicName, string dependPublicName)
		{
			bool isRelevant = true;

			try
			{
				string vpmsName = modelParameters.GetModelProperty(publicName).VpmsName;
				string dependVpmsName = modelParameters.GetModelProperty(dependPublicName).VpmsName;

                isRelevant = IsRelevantAttributeDirect(vpmsName, dependVpmsName);
			}
			catch (ModelPropertyException e)
			{
                throw new VpmsException(e.ToString(), e);
			}

			return isRelevant;
		}

        /// <summary>
        /// Runs the native Available call for the pair of names. 0 returns false and 1 returns
        /// true; both clear the error and keep the short message in lastMessage. -1 is reported as
        /// UndefinedModelValue, with the long message used as the referenced name for the control
        /// ids.
        /// </summary>
        protected bool IsRelevantAttributeDirect(string vpmsName, string dependentVpmsName)
        {
            StringBuilder shortMessage = new StringBuilder(bufferSize);
            StringBuilder longMessage = new StringBuilder(bufferSize);
            int returnValue = DllImport_NativeMethods.Available(handler, vpmsName, dependentVpmsName, 
                shortMessage, shortMessage.Capacity, longMessage, longMessage.Capacity);
            switch (returnValue)
			{
				case 0:
					this.vpmsError.Clear();
                    this.lastMessage = shortMessage.ToString();
					return false;

				case 1:
					this.vpmsError.Clear();
                    this.lastMessage = shortMessage.ToString();
					return true;

				case -1:
					this.vpmsError.Code = (int)VpmsErrorCode.UndefinedModelValue;
					this.vpmsError.Message = string.Format(Resources.ComputeError, shortMessage.ToString());
					break;
			}

            GetControlIds(vpmsName, longMessage.ToString());

			throw new VpmsModelException(this, this.vpmsError);
		}
		#endregion
	}

	public enum ComputingDefault
	{
		OnlyWhenInitialize = 0,
        UserPriority = 1,
        Always = 2,
        AlwaysAllItems = 3
	}
}
