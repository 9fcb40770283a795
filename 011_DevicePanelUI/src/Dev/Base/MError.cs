using System;
using System.Diagnostics;

namespace Dev.Base
{
	/// <summary>
	/// Handles exceptions of the application
	/// </summary>
	public static class MError
	{

        /// <summary>
        /// Event that is fired when an exception occurs that must be handled centrally.
        /// </summary>
        private static event FErrorHandler g_ErrorEvent;

        /// <summary>
        /// Each registration adds one invocation, so a handler registered twice runs twice per
        /// error. The event is static and lasts for the process.
        /// </summary>
        public static void RegisterHandler(FErrorHandler fErrorHandler)
        {
            g_ErrorEvent += fErrorHandler;
        }

        /// <summary>
        /// Frame math: GetMethod(2) loads frame 3. Frame 0 is Load, 1 is GetMethod, 2 is this
        /// Process and 3 is its caller. Any method added between here and GetMethod shifts the
        /// reported caller.
        /// </summary>
        [DebuggerStepThrough]
        public static void Process(Exception oExContext)
        {
            try
            {
                // skip Current method => +1                
                ErrorHandlerAction(MethodInfo.GetMethod(2, null), oExContext, "");
            }
            // Do not reforward exception, just Eat it
            catch ( Exception ){}
        }

        /// <summary>
        /// Forward a formatted string to the central error processor
        /// </summary>
        /// <param name="sLocalEventFormat">Formatted string</param>
        /// <param name="Params">Parameters for the formatted string</param>
        [DebuggerStepThrough]
        public static void Process(string sLocalEventFormat, params object[] Params)
        {
            try
            {
                // A format string that does not match Params throws FormatException, which is
                // swallowed below, so nothing reaches the handlers.
                string sLocalEvent = string.Format(sLocalEventFormat, Params);
                // skip Current method => +1
                ErrorHandlerAction(MethodInfo.GetMethod(2, null), null, sLocalEvent);
            }
            // Do not reforward exception, just Eat it
            catch (Exception ) { }
        }

        /// <summary>
        /// Forward a string and an exception to the central error processor
        /// </summary>
        /// <param name="oExContext">Exception to process</param>
        /// <param name="sLocalEventFormat">Formatted string</param>
        /// <param name="Params">Parameters for the formatted string</param>
        [DebuggerStepThrough]
        public static void Process(Exception oExContext, string sLocalEventFormat, params object[] Params)
        {
            try
            {
                string sLocalEvent = string.Format(sLocalEventFormat, Params);
                // skip Current method => +1
                ErrorHandlerAction(MethodInfo.GetMethod(2, null), oExContext, sLocalEvent);
            }
            // Do not reforward exception, just Eat it
            catch (Exception ){}
		}

        [DebuggerStepThrough]
        private static void ErrorHandlerAction(MethodInfo oMethodInfo, Exception oException, string sLocalEvent)
        {
            // Handler failures are swallowed so that reporting an error never throws into the
            // caller. An exception from one handler also stops the handlers registered after it.
            try
            {
                // Call registered error handlers
                if (g_ErrorEvent != null)
                    g_ErrorEvent(new ErrorArgs(oMethodInfo, oException, sLocalEvent));
            }
            catch (Exception )
            {
            }

             if (oException != null)
                 string.Format("{0} ({1})", sLocalEvent, oException.Message);
        }
    }

    /// <summary>
	/// Method info sent by ErrorProcessor
	/// </summary>
    [Serializable, System.Reflection.Obfuscation(Feature = "renaming")]
	public sealed class MethodInfo
	{
        /// <summary>
        /// GetMethod(2) reaches frame 3, which is the caller of this method. NoInlining keeps this
        /// frame on the stack so the count holds.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetMethodName()
        {
            return MethodInfo.GetMethod(2,null).FullName;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetMethodName(params object[] aoArgs)
        {
            return MethodInfo.GetMethod(2, aoArgs).FullName;
        }

        /// <summary>
        /// nBackFrame counts from the caller of GetMethod, and one is added for this method's own
        /// frame. NoInlining here and on Load keeps that count true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static public MethodInfo GetMethod(int nBackFrame, object[] aoParams)
		{
            MethodInfo oMethod = new MethodInfo();
            oMethod.Load(nBackFrame + 1, aoParams);
            return oMethod;
		}
		/// <summary>
		/// This constructor is mandatory for the XML Serialization
		/// </summary>
		public MethodInfo() { }

		#region Constructor

		/// <summary>
		/// Create Method info from a base method
		/// </summary>
		/// <param name="oMethod"></param>
		public MethodInfo(System.Reflection.MethodBase oMethod)
		{
			Load(oMethod);
		}

        /// <summary>
        /// Load the method info from a method .NET instrospection system
        /// </summary>
        /// <param name="oMethod"></param>
        public void Load( System.Reflection.MethodBase oMethod )
        {
            m_sMethodName = oMethod.Name;

            Type oDeclaringType = oMethod.DeclaringType;
            // Methods with no declaring type, such as dynamic or module-level methods, get "?" for
            // both class and assembly.
            if (oDeclaringType == null)
            {
                m_sClassName = "?";
                m_sAssemblyName = "?";
                return;
            }

            // Type.ToString gives the namespace-qualified name, such as Dev.Base.MError.
            m_sClassName = oDeclaringType.ToString();
            m_sAssemblyName = oDeclaringType.Assembly.GetName().Name;
        }

        #endregion

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Load( int nBackFrame, object[] aoParams )
        {
            StackTrace oStackTrace = new StackTrace();
            if( oStackTrace.FrameCount > 0 )
            {
                // A depth past the stack falls back to the outermost frame instead of throwing.
                if (nBackFrame > oStackTrace.FrameCount)

                {
                    System.Reflection.MethodBase oCurrentMethod = oStackTrace.GetFrame(oStackTrace.FrameCount - 1).GetMethod();
                    Load(oCurrentMethod);
                }
                else
                {
                    System.Reflection.MethodBase oCurrentMethod = oStackTrace.GetFrame(nBackFrame).GetMethod();
                    Load(oCurrentMethod);
                }
            }

			// Parameters are stored even when no frame was read.
			m_aoParams = aoParams;
        }

		#region Properties

		/// <summary>
		/// Methode name where the error was raised
		/// </summary>
        public string MethodName { get { return m_sMethodName; } }

        /// <summary>
        /// This is the simple assembly name, without version or culture.
        /// </summary>
        public string AssemblyName { get { return m_sAssemblyName; } }

        /// <summary>
		/// Class name of the method where the error was raised
		/// </summary>
        public string ClassName { get { return m_sClassName; } }

        /// <summary>
        /// Full name of the method where the error was raised, with its parameters
        /// </summary>
        public string FullName { get { return string.Format("{0}.{1}({2})", ClassName, MethodName, Parameters); } }

        /// <summary>
        /// Strings are quoted, value types are written bare, other objects go in braces and null is
        /// written as null. The arguments ("a", 3, null) give "a",3,null.
        /// </summary>
        public string Parameters
        {
            get
            {
                System.Text.StringBuilder oParameters = new System.Text.StringBuilder();
                if (m_aoParams != null)
                {
                    foreach (object oObject in m_aoParams)
                    {
                        if (oParameters.Length > 0)
                            oParameters.Append(",");

                        if (oObject == null)
                            oParameters.Append("null");
                        else
                            if (oObject.GetType() == typeof(string))
                                oParameters.Append("\"" + oObject.ToString() + "\"");
                            else
                                if (oObject.GetType().IsValueType)
                                    oParameters.Append(oObject.ToString());
                                else
                                    oParameters.Append("{" + oObject.ToString() + "}");
                    }
                }

                return oParameters.ToString();
            }
        }

		#endregion

		#region Public Methods
		/// <summary>
		/// Format the class and method name
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return this.FullName;
		}
		#endregion


        private string m_sMethodName;
        private string m_sClassName;
        private string m_sAssemblyName;
        private object[] m_aoParams;

	}
}
