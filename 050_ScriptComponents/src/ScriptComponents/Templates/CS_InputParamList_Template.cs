    // Copies the input enumerable into a new list, turning null items into default values; a null
    // input keeps null.
    List<{C62D29C7-F213}> {7F0A2DDA-D43D} = null;
    if (inputs[{C9474A41-931A}] != null)
    {
      {7F0A2DDA-D43D} = new List<{C62D29C7-F213}>();
      foreach (object __item in (IEnumerable)inputs[{C9474A41-931A}])
        {7F0A2DDA-D43D}.Add(__item == null ? default({C62D29C7-F213}) : ({C62D29C7-F213})__item);
    }
