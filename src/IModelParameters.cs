/*
 * Declares the contract a model handler relies on. It covers dependency and readiness queries
 * between model properties, lookups between public names and model names, and the model file's
 * lifecycle through InitializeModel, InitializeProperties and CloseModel. A ModelHandler puts
 * itself into the ModelHandler property when it takes an instance, and sets it back to null before
 * disposing that instance.
 */
using System;
using System.Collections.Generic;

namespace Rentador.Vpms
{
    public interface IModelParameters : IDisposable
    {
        ModelPropertyList GetDependencies(ModelProperty modelProperty);

        bool IsDependOn(ModelProperty modelProperty, ModelProperty dependOnModelProperty);
        bool IsDependOnDefault(ModelProperty modelProperty, ModelProperty dependOnModelProperty);
        bool IsDependOnState(ModelProperty modelProperty, ModelProperty dependOnModelProperty);
        bool IsDependOnItems(ModelProperty modelProperty, ModelProperty dependOnModelProperty);
        bool IsDependOnValue(ModelProperty modelProperty, ModelProperty dependOnModelProperty);

        ModelHandler ModelHandler { get; set; }

        bool IsReadyToCompute();
        bool IsReadyToCompute(ModelProperty modelProperty);
        /// <summary>
        /// The overloads narrow the check from the whole model to one property, and then to one
        /// kind of dependency; ModelHandler.SetDefault uses the last form with DependType.Default.
        /// </summary>
        bool IsReadyToCompute(ModelProperty modelProperty, DependType dependType);

        string GetPublicName(string vpmsName, PropertyType propertyType);
        string GetPublicName(string vpmsName, bool throwException);
        string GetPublicName(string vpmsName);
        string GetPublicName(string vpmsName, PropertyType propertyType, bool throwException);

        ModelProperty GetModelProperty(string publicName);
        ModelProperty GetModelProperty(string publicName, PropertyType propertyType);
        Dictionary<string, ModelPropertyList>.KeyCollection GetPublicNames();

        string ModelFileName { get; }

        bool HasModelFile();

        string ProductName { get; }

        bool Contains(string publicName, out string postFix);

        void InitializeModel();
        void InitializeProperties();

        void CloseModel();
    }

    public interface IModelParametersOfferData : IModelParameters, IDisposable
    {
        List<string> GetOfferDataModelPropertyPublicNameListForOutputPreprocessing();
    }

    /// <summary>
    /// Flags, so kinds combine: Value | State is 5 and all four together give 15.
    /// </summary>
    [Flags]
    public enum DependType
    {
        Value = 1,
        Default = 2,
        State = 4,
        Items = 8
    }
}
