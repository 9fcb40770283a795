/*
 * Declares the callback type that receives an ErrorArgs object describing an error.
 */
namespace Dev.Base {
    public delegate void FErrorHandler(ErrorArgs oErrorArgs);
}
