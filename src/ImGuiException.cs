/*
 * Raised for ImGui context errors, such as attaching a second live context.
 */
using System;

namespace Akytos; 

public class ImGuiException : Exception {
   public ImGuiException(string message) : base(message) { }
}
