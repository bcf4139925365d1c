/*
 * Times named code sections with the realtime clock and writes each name's average to a text file.
 * start_trace stores a start time in a static table entry keyed by name; end_trace adds the
 * elapsed time and counts one call. output_results sorts by average, writes under the app's
 * persistent data path, zeroes the counts and pauses. The public methods are Conditional, so a
 * call compiles only where the calling file defines PROFILING_ENABLED. The parameterless forms
 * name the section after their caller.
 */
#define PROFILING_ENABLED

using System.Collections;
using System.Collections.Generic;
using System.Linq; //For profiling
using System.Diagnostics;
using System.Reflection;
using System;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

//Intended usage:
//	Call end_trace()/start_trace() anywhere in code
//	to determine how long whatever is being profied is taking
//	Start/end calls can be nested as well without side-effect.
public class CodeProfiler
{
	private const string RESULTS_FILE_NAME = "PerformanceResults";
	private const string RESULTS_FILE_SUFFIX = "/PerformanceResults.txt";
	/// <summary>
	/// Factor between adjacent time units, for example from seconds to milliseconds.
	/// </summary>
	private const float CONTIGUOUS_METRIC_UNIT_EXPONENT = 1000;

	/// <summary>
	/// Unit names without their ending; output_results appends "econds".
	/// </summary>
	private static readonly string[] TIME_UNIT_PREFIXES =  { "S", "Millis", "Micros", "Nanos" };
	
    //Each profiling unit.
	private class FunctionProfile
	{
		/// <summary>
		/// Set by start_trace and cleared by end_trace. There is one per name, so a second start of
		/// the same name before its end replaces the first time.
		/// </summary>
		public float m_start_timestamp = 0.0f;
		public float m_running_total_time = 0.0f;
		public UInt32 m_total_calls = 0;

		public float calculate_average_time()
		{
			float temp_average = 0.0f;
			if ( m_total_calls > 0 )
			{
				// With zero calls the average is 0 instead of a division by zero.
				temp_average = m_running_total_time/m_total_calls;
			}
			return temp_average;
		}		

		public void reset()
		{
			m_start_timestamp = 0.0f;
			m_running_total_time = 0.0f;
			m_total_calls = 0;
		}
	}

	private CodeProfiler()
	{
	}
	
	/// <summary>
	/// An entry is created on the first start_trace for a name and is never removed; reset_profiles
	/// only zeroes it.
	/// </summary>
	private static IDictionary<string, FunctionProfile> s_function_table = new Dictionary<string, FunctionProfile>();
	/// <summary>
	/// Stops output_results from running again while a write is in progress.
	/// </summary>
	private static bool s_writing_to_file = false;
 	private static bool s_paused = false;

	// Resets all profiles and resumes tracing.
	[Conditional("PROFILING_ENABLED")]
	public static void restart()
	{
		reset_profiles();
		s_paused = false;		
	}

	//Toggles whether tracing performance or not.
	[Conditional("PROFILING_ENABLED")]
	public static void toggle_pause()
	{
		s_paused = !s_paused;
	}
	
	//Prints out profiling to profiling file
	[Conditional("PROFILING_ENABLED")]
	public static void output_results()
	{
		if ( s_writing_to_file )
		{
			return;
		}
		
		// An empty table writes nothing but is still paused below.
		if ( s_function_table.Count > 0 ) 
		{
			s_writing_to_file = true;
			List<KeyValuePair<string, FunctionProfile>> sorted_profiles = s_function_table.ToList();
			// Sorted by average in descending order, slowest first.
			sorted_profiles.Sort( ( x, y ) => y.Value.calculate_average_time().CompareTo(x.Value.calculate_average_time()) );
			String [] profiling_results = new String[sorted_profiles.Count+1];
			profiling_results[0] = "Average Timing Results:";
			UInt32 profile_index = 1;

			//Build Output strings.
			foreach ( KeyValuePair<string, FunctionProfile> profile in sorted_profiles )
			{
				float seconds_time = profile.Value.calculate_average_time();
				UInt32 unit_index = 0;
				float metric_time = 1.0f;
				// Multiplies by 1000 until the value reaches 1 or the unit reaches Nanos. An
				// average of 0.0025 s prints as 2.5 Milliseconds, and an average of 0 ends at
				// Nanos and prints 0 Nanoseconds.
				while ( seconds_time * metric_time < 1.0f && unit_index < (TIME_UNIT_PREFIXES.Length-1) )
				{
					metric_time *= CONTIGUOUS_METRIC_UNIT_EXPONENT;
					++unit_index;
				}
				
				profiling_results[profile_index] = profile.Key + "\n" + 
										(seconds_time*metric_time).ToString() + 
										" " + TIME_UNIT_PREFIXES[unit_index] + 
										"econds\n" + "Total Calls: " + 
										profile.Value.m_total_calls + 
										"\n" + "====================================================";
				++profile_index;
			}

			string full_file_name = Application.persistentDataPath + RESULTS_FILE_SUFFIX;
			// An earlier results file is replaced, not appended to.
			if ( File.Exists( full_file_name ) )
			{
				File.Delete( full_file_name );
			}
			TextWriter text_writer = File.CreateText( full_file_name );
			for ( UInt32 function_index = 0; function_index < profiling_results.Length; ++function_index )
			{
				text_writer.WriteLine( profiling_results[function_index] );
			}
			text_writer.Close();
			// Counts are cleared after writing, so each file covers only the time since the last
			// restart or output.
			reset_profiles();
			s_writing_to_file = false;
		}
		// Pauses whether or not anything was written; restart or toggle_pause resumes tracing.
		s_paused = true;
		return;
	}

	[Conditional("PROFILING_ENABLED")]
	public static void start_trace()
	{
		// The stack walk runs before the start time is taken, so its cost is not measured.
		start_trace( get_qualified_calling_function_name() );
	}

	[Conditional("PROFILING_ENABLED")] // Allows you to specify profile name, set to correct frame.
	public static void start_trace( string profile_name )
	{
		if ( s_paused )
		{
			return;
		}
		
		FunctionProfile function_profile = null;

		// Referenced param.
		if ( !s_function_table.TryGetValue( profile_name, out function_profile ) )
		{
			// A new name is first added with a null value, and the block below puts a real profile
			// in its place.
			s_function_table.Add( profile_name, function_profile );
		}
		
		if( function_profile == null )
		{
			function_profile = new FunctionProfile();
			//Save it back as the profile
			s_function_table[profile_name] = function_profile;
		}
		// Real time since startup is used, so timeScale changes do not affect the measurement.
		function_profile.m_start_timestamp = Time.realtimeSinceStartup;
	}

	[Conditional("PROFILING_ENABLED")]
	public static void end_trace()
	{
		// Taken before the stack walk so that the walk's cost is left out.
		float ending_time_stamp = Time.realtimeSinceStartup;
		end_trace_internal( get_qualified_calling_function_name(), ending_time_stamp );
	}
	
	[Conditional("PROFILING_ENABLED")]
	public static void end_trace(string profile_name)
	{
		end_trace_internal( profile_name, Time.realtimeSinceStartup );
	}

	private static void end_trace_internal( string profile_name, float ending_time_stamp )
	{
		if ( s_paused )
		{
			return;
		}
		
		FunctionProfile function_profile = null;
		if ( s_function_table.TryGetValue( profile_name, out function_profile ) &&
			 function_profile != null )
		{
			// Elapsed time is clamped at zero, then the start time is cleared and one call is
			// counted.
			function_profile.m_running_total_time += Mathf.Max( ending_time_stamp - function_profile.m_start_timestamp, 0.0f );
			function_profile.m_start_timestamp = 0.0f;
			++function_profile.m_total_calls;
		}
		else
		{
			// Reached only for a name never started since the table was created; reset keeps
			// names, so a reset alone does not trigger it.
			Debug.LogWarning( "Called end_trace() without matching start_trace() for " + profile_name + "!" );
		}
	}
	
	private static string get_qualified_calling_function_name()
	{
		// Frame 0 is this method and frame 1 is the parameterless start_trace or end_trace, so
		// frame 2 is their caller. The result has the form TypeName::MethodName.
		MethodBase function_base = (new StackTrace()).GetFrame( 2 ).GetMethod();
		return function_base.DeclaringType.Name + "::" + function_base.Name;
	}

	private static void reset_profiles()
	{
		// Zeroes each profile but keeps its key, so a name still appears in later output, with
		// zero calls.
		foreach ( KeyValuePair<string, FunctionProfile> profile in s_function_table )
		{
			profile.Value.reset();
		}
	}
}
