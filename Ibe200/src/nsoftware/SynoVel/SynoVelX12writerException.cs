/*
 * Exception type that hands a message, an inner exception or an engine exception to the matching
 * SynoVelException constructor.
 */
namespace nsoftware.SynoVel {
    public class SynoVelX12writerException : SynoVelException {
        // constructors
        public SynoVelX12writerException() {
        }
        public SynoVelX12writerException(string msg) : base(msg) {
        }
        public SynoVelX12writerException(string msg, System.Exception e) : base(msg, e) {
        }

        /// <summary>
        /// Internal, so only code inside this assembly can wrap an engine exception.
        /// </summary>
        internal  SynoVelX12writerException(Ibe200.Database.EngineException e) : base(e) {
        }
    }
}
