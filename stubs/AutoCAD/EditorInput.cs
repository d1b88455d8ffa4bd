// A stand-in for AutoCAD's managed API (EditorInput): the command line is standard input and output.
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Cancel
    }

    public class PromptEntityResult
    {
        public PromptStatus Status { get; set; }
        public ObjectId ObjectId { get; set; }
    }

    public class Editor
    {
        /// <summary>Writes the prompt and reads the picked entity's number; an empty answer cancels.</summary>
        public PromptEntityResult GetEntity(string message)
        {
            Console.Write(message + ": ");
            string answer = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(answer))
            {
                return new PromptEntityResult { Status = PromptStatus.Cancel };
            }
            return new PromptEntityResult { Status = PromptStatus.OK, ObjectId = new ObjectId(int.Parse(answer)) };
        }

        public void WriteMessage(string message)
        {
            Console.WriteLine(message);
        }
    }
}
