using UnityEngine;

// Answers of http's requests: the response Content, its raw text and the package it came in
public delegate void NetworkCallback(object content, string json, ResponsePackage resp = null);

// A failed request: package is null when the request itself failed, set when the server answered Error:true
public delegate void NetworkErrorCallback(WWW www, ResponsePackage resp = null);

// A plain web request (a texture, a text)
public delegate void NetworkWWWCallback(WWW www);
