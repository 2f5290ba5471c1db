function doubleIt(_value)
{
    var _sum = 0;
    for (var _i = 0; _i < 2; _i++)
    {
        if (_i > 5) continue;
        _sum += _value;
    }
    switch (_sum) { case 0: break; }
    return _sum;
}
