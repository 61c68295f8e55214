// Red where the second buffer's integer a_Value arrives as 7, green elsewhere.
#type vertex
#version 330 core
layout(location = 0) in vec2 a_Position;
layout(location = 1) in int a_Value;
flat out int v_Value;
void main() { v_Value = a_Value; gl_Position = vec4(a_Position, 0.0, 1.0); }

#type fragment
#version 330 core
flat in int v_Value;
out vec4 color;
void main() { color = v_Value == 7 ? vec4(1.0, 0.0, 0.0, 1.0) : vec4(0.0, 1.0, 0.0, 1.0); }
