"""Prepares the Python 3 runtime once, when the language starts: imports the script context (from
site-rhinopython, laid out just before), so that it is loaded when the first script runs."""
import scriptcontext
