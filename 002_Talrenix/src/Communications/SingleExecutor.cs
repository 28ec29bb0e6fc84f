using System;

namespace Talrenix.Communications
{
    /// <summary>Provides asynchronous transmit/receive services assuming one connection is present.</summary>
    public class SingleExecutor : Executor
    {
        /// <summary>Synchronously processes the instruction collection sequentially.</summary>
        /// <param name="instructions">A parameter array of <see cref="Instruction">Instructions</see> to execute.</param>
        public override bool Execute(params Instruction[] instructions)
        {
            // Both Execute and SendPacket require exactly one attached connection and throw for
            // zero or for more than one.
            if (Count == 0)
                throw new ArgumentNullException("No connections attached.");
            else if (Count > 1)
                throw new ArgumentException("More that one connection attached.");

            bool ok = true;

            var cn = connections[0];
            // Locking the connection keeps a batch of instructions from interleaving with a
            // SendPacket or another Execute on the same link.
            lock (cn)
            {
                for (int i = 0; i < instructions.Length; i++)
                {
                    InstructionSentEvent(instructions[i]);
                    // A failed instruction does not stop the batch; later instructions still run,
                    // and the overall result becomes false.
                    instructions[i].Status = cn.Process(instructions[i]);
                    if (instructions[i].Status != ProcessError.None)
                        ok = false;
                }
            }
            return ok;
        }

        /// <summary>Synchronously sends the byte array sequentially.</summary>
        /// <param name="data">A byte array to transmit.</param>
        public override bool SendPacket(byte[] data)
        {
            if (Count == 0)
                throw new ArgumentNullException("No connections attached.");
            else if (Count > 1)
                throw new ArgumentException("More that one connection attached.");

            var cn = connections[0];
            bool sent;

            lock (cn)
            {
                sent = cn.SendPacket(data);
            }
            return sent;
        }
    }
}
