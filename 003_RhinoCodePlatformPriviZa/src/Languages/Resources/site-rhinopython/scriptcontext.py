"""The context a script runs in: the document it works on (doc) and what runs it (id: 2 while a node
editor's script runs, else 0). The node editor's runs set both and set them back when they end."""

id = 0
doc = None
