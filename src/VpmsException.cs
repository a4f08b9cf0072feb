/*
 * Defines an exception hierarchy rooted at VpmsException. Callers can catch that one base type for
 * every failure listed here, or catch a subclass for a specific case. Each constructor passes its
 * arguments straight to the base Exception constructor.
 */
using System;

namespace Rentador.Vpms {

  [Serializable]
  public class VpmsException : Exception {

    public VpmsException() : base() {
    }

    public VpmsException( string message ) : base( message ) {
    }

    public VpmsException( string message , Exception innerException ) : base( message , innerException ) {
    }

  }

  /// <summary>
  /// Only message-taking constructors exist, so this exception always carries a message.
  /// </summary>
  [Serializable]
  public class SchemaValidationException : VpmsException {

    public SchemaValidationException( string message ) : base( message ) {
    }

    public SchemaValidationException( string message , Exception innerException ) : base( message , innerException ) {
    }

  }

  [Serializable]
  public class GetMissingAttributesException : VpmsException {

    /// <summary>
    /// Implicitly calls the parameterless VpmsException constructor, so Exception's default message
    /// applies.
    /// </summary>
    public GetMissingAttributesException() {
    }

    public GetMissingAttributesException( string message ) : base( message ) {
    }

    public GetMissingAttributesException( string message, Exception inner ) : base( message, inner ) {
    }

  }


  [Serializable]
  public class CarInsuranceException : VpmsException {

    public CarInsuranceException() : base() {
    }

    public CarInsuranceException( string message ) : base( message ) {
    }

    public CarInsuranceException( string message , Exception inner ) : base( message , inner ) {
    }

  }


} // namespace Rentador.Vpms
